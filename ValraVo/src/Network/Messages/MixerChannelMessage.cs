/*
 * Defines message type 710, which carries a channel ID, an action (Add, Transform or Delete) and a
 * channel name. InitializePayload creates each property and adds it to the payload list, in the
 * order ID, action, name.
 */
using System.Collections.Generic;
using DataStreamer;
using DataStreamer.Types;

namespace ValraVo.Network.Messages
{
    public class MixerChannelMessage : PrireNexMessageBase
    {
        public enum MixerChannelActionEnum
        {
            Add,
            Transform,
            Delete
        }

        public TypeUInteger32 ID { get; private set; }
        public TypeEnum<MixerChannelActionEnum> MixerChannelAction { get; private set; }
        public TypeString MixerChannelName { get; private set; }

        public MixerChannelMessage()
            : base(710)
        { }

        protected override void InitializePayload(List<IBitStreamer> payload)
        {
            payload.Add(ID = new TypeUInteger32());
            payload.Add(MixerChannelAction = new TypeEnum<MixerChannelActionEnum>());
            payload.Add(MixerChannelName = new TypeString());
        }
    }
}
