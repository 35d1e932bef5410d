/*
 * Mouse event data for the instrument area, adding the current pattern, sequence and track. When
 * there is neither a sequence nor a track, the event applies to all tracks.
 */
using SoundEngine3.SequenceContent;

namespace ValraVo.TrackArea.Events
{
    public class InstrumentAreaArgs : BaseAreaArgs
    {
        public Pattern CurrentPattern { get; set; }

        public Sequence CurrentSequence { get; set; }

        public Track CurrentTrack { get; set; }

        public bool AllTracksIsSet 
        {
            get 
            {
                return CurrentSequence == null && CurrentTrack == null;
            }
        }

        public override string ToString()
        {
            return "Reference: DeltaPosition: " + base.DeltaPositionX + ", " + base.DeltaPositionY;
        }
    }
}
