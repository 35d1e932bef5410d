/*
 * Network packet 702 describing a track change: its id, the action, the track name, and the
 * synthesizer name and version.
 */
using DataStreamer;
using DataStreamer.Types;
using System.Collections.Generic;
using ValraVo.Network.Chat;
namespace ValraVo.Network.Messages
{
    public class TrackMessage : PrireNexMessageBase
    {
        public TypeUInteger32 ID { get; private set; }

        public TypeEnum<TrackActionEnum> TrackAction { get; private set; }

        public TypeString Name { get; private set; }

        public TypeString SynthesizerName { get; private set; }

        public TypeUInteger32 SynthesizerVersion { get; private set; }

        public TrackMessage()
            : base(702)
        {

        }

        /// <summary>
        /// Each property is created in its Add call, so it is null until this runs; the list order
        /// is the payload field order.
        /// </summary>
        protected override void InitializePayload(List<IBitStreamer> payload)
        {
            payload.Add(ID = new TypeUInteger32());
            payload.Add(TrackAction = new TypeEnum<TrackActionEnum>());
            payload.Add(Name = new TypeString());
            payload.Add(SynthesizerName = new TypeString());
            payload.Add(SynthesizerVersion = new TypeUInteger32());
        }

        /// <summary>
        /// Unlike PatternActionEnum, Remove here has the value 1.
        /// </summary>
        public enum TrackActionEnum
        {
            Add,
            Remove,
            IndexChanged,
        }

    }
}
