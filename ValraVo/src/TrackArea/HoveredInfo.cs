/*
 * Holds the result of a pick in the track area: the reference hit, a cycle marker or the timeline
 * pointer, an event point with its index, or the closest point on an event line. CycleTouch
 * reports whether either marker or the pointer was hit.
 */
using SoundEngine3.SequenceContent;
using SharpDepend.Datatypes;
namespace ValraVo.TrackArea
{
    public class HoveredInfo<TSequenceType> where TSequenceType : ITransformSequenceObject
    {
        public TSequenceType Reference;

        public bool CycleStart { get; set; }

        public bool CycleStop { get; set; }

        public bool TimelinePointer { get; set; }

        /// <summary>
        /// This is used to get an EventPoint
        /// </summary>
        public bool EventClosestLinePointEnabled;

        public Event InEvent;

        public Vector2 EventClosestLinePoint;

        public TrackAreaEditor.EventPointInfo EventPointInfo;

        public int EventPointIndex;

        internal bool CycleTouch()
        {
            return CycleStart || CycleStop || TimelinePointer;
        }
    }
}
