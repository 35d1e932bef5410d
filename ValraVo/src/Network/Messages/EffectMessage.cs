/*
 * Network packet 711 describing an effect change on a mixer channel. It carries the effect id, the
 * action, the DSP name and version, and the new and previous index.
 */
using DataStreamer;
using DataStreamer.Types;
using System.Collections.Generic;
namespace ValraVo.Network.Messages
{
    public class EffectMessage : PrireNexMessageBase
    {
        public TypeUInteger32 ID { get; private set; }

        public TypeUInteger32 MixerChannelID { get; private set; }

        public TypeEnum<EffectActionEnum> EffectAction { get; private set; }

        public TypeString DspName { get; private set; }

        public TypeUInteger32 DspVersion { get; private set; }

        public TypeUInteger16 Index { get; private set; }

        public TypeUInteger16 OldIndex { get; private set; }

        public EffectMessage()
            : base(711)
        {

        }

        /// <summary>
        /// Each property is created inside its Add call, so all stay null until this method has
        /// run; the order of the Add calls sets the field order in the payload.
        /// </summary>
        protected override void InitializePayload(List<IBitStreamer> payload)
        {
            payload.Add(ID = new TypeUInteger32());
            payload.Add(MixerChannelID = new TypeUInteger32());
            payload.Add(EffectAction = new TypeEnum<EffectActionEnum>());
            payload.Add(DspName = new TypeString());
            payload.Add(DspVersion = new TypeUInteger32());
            payload.Add(Index = new TypeUInteger16());
            payload.Add(OldIndex = new TypeUInteger16());
        }

        public enum EffectActionEnum
        {
            Add,
            Transform,
            Delete,
        }
    }
}
