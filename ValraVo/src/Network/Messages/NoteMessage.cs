/*
 * Network packet 703 carrying one note edit. It holds the action, the start and length as floats,
 * the pan, key and velocity, and the pattern and track the note belongs to.
 */
using DataStreamer;
using DataStreamer.Types;
using System.Collections.Generic;
using ValraVo.Network.Chat;
namespace ValraVo.Network.Messages
{
    public class NoteMessage : PrireNexMessageBase
    {
        public TypeUInteger32 ID { get; private set; }

        public TypeEnum<NoteActionEnum> NoteAction { get; private set; }

        public TypeFloat32 Start { get; private set; }
        
        public TypeFloat32 Length { get; private set; }

        public TypeUInteger8 Pan { get; private set; }

        /// <summary>
        /// Key and velocity use 7-bit fields, matching the 0 to 127 range of MIDI note numbers and
        /// velocities.
        /// </summary>
        public TypeUInteger7 NoteKey { get; private set; }

        public TypeUInteger7 NoteVelocity { get; private set; }

        public TypeUInteger16 PatternId { get; private set; }

        public TypeUInteger16 TrackId { get; private set; }

        public NoteMessage()
            : base(703)
        {

        }

        /// <summary>
        /// Properties are assigned inside the Add calls, so they are null until this runs; the list
        /// order is the payload field order.
        /// </summary>
        protected override void InitializePayload(List<IBitStreamer> payload)
        {
            payload.Add(ID = new TypeUInteger32());
            payload.Add(NoteAction = new TypeEnum<NoteActionEnum>());
            payload.Add(Start = new TypeFloat32());
            payload.Add(Length = new TypeFloat32());
            payload.Add(Pan = new TypeUInteger8());
            payload.Add(NoteKey = new TypeUInteger7());
            payload.Add(NoteVelocity = new TypeUInteger7());
            payload.Add(PatternId = new TypeUInteger16());
            payload.Add(TrackId = new TypeUInteger16());
        }

        public enum NoteActionEnum
        {
            Add,
            Transform,
            Remove,
            Delete,
        }
    }
}
