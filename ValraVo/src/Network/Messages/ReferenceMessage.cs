/*
 * Network packet 700 for a pattern reference placed on a track. It carries the action, the start
 * and length as floats, the track index and the pattern id.
 */
using DataStreamer;
using DataStreamer.Types;
using System.Collections.Generic;
using ValraVo.Network.Chat;
namespace ValraVo.Network.Messages
{
    public class ReferenceMessage : PrireNexMessageBase
    {
        public TypeUInteger32 ID { get; private set; }

        public TypeEnum<ReferenceActionEnum> ReferenceAction { get; private set; }

        public TypeFloat32 Start { get; private set; }

        public TypeFloat32 Length { get; private set; }

        public TypeUInteger16 TrackIndex { get; private set; }

        public TypeUInteger16 PatternId { get; private set; }

        public ReferenceMessage()
            : base(700)
        {

        }

        /// <summary>
        /// Properties are null until this runs, since each is created inside its Add call; the list
        /// order is the payload field order.
        /// </summary>
        protected override void InitializePayload(List<IBitStreamer> payload)
        {
            payload.Add(ID = new TypeUInteger32());
            payload.Add(ReferenceAction = new TypeEnum<ReferenceActionEnum>());
            payload.Add(Start = new TypeFloat32());
            payload.Add(Length = new TypeFloat32());
            payload.Add(TrackIndex = new TypeUInteger16());
            payload.Add(PatternId = new TypeUInteger16());
        }

        public enum ReferenceActionEnum
        {
            Add,
            Transform,
            Remove,
            Delete,
        }

    }
}
