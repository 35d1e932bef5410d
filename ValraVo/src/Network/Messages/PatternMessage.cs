/*
 * Network packet 701 naming a pattern and the action applied to it.
 */
using DataStreamer;
using DataStreamer.Types;
using System.Collections.Generic;
using ValraVo.Network.Chat;
namespace ValraVo.Network.Messages
{
    public class PatternMessage : PrireNexMessageBase
    {
        public TypeUInteger32 ID { get; private set; }

        public TypeEnum<PatternActionEnum> ReferenceAction { get; private set; }

        public TypeString Name { get; private set; }

        public PatternMessage()
            : base(701)
        {

        }

        protected override void InitializePayload(List<IBitStreamer> payload)
        {
            // Assigned inside the Add calls, so the properties are null until this method runs.
            payload.Add(ID = new TypeUInteger32());
            payload.Add(ReferenceAction = new TypeEnum<PatternActionEnum>());
            payload.Add(Name = new TypeString());
        }

        public enum PatternActionEnum
        {
            Add,
            /// <summary>
            /// Pinned to 2, so IndexChanged is 3 and no member has the value 1.
            /// </summary>
            Remove = 2,
            IndexChanged,
        }
    }
}
