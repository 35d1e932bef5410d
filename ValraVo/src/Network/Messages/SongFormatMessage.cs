/*
 * Network packet 704, whose payload is a single string field, Data, created in InitializePayload.
 */
using DataStreamer;
using DataStreamer.Types;
using System.Collections.Generic;
using ValraVo.Network.Chat;
namespace ValraVo.Network.Messages
{
    public class SongFormatMessage : PrireNexMessageBase
    {
        public TypeString Data { get; private set; }

        public SongFormatMessage()
            : base(704)
        {

        }

        protected override void InitializePayload(List<IBitStreamer> payload)
        {
            payload.Add(Data = new TypeString());
        }
    }
}
