/*
 * Common base for the network packets. It passes each subclass's packet id to DataPackBase and
 * carries the application given to Initialize, which is null before that call.
 */
using DataStreamer;
using DataStreamer.Types;
namespace ValraVo.Network.Messages
{
    public abstract class PrireNexMessageBase : DataPackBase
    {
        public IValraVoApplication Application { get; private set; }

        internal BaseSocketCommunication FromClient { get; set; }

        public PrireNexMessageBase(ushort packetId) : base(packetId)
        {
            
        }

        public void Initialize(IValraVoApplication application)
        {
            Application = application;
        }
    }
}
