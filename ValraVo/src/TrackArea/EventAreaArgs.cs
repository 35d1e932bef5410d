/*
 * Argument type for the event area; adds nothing to BaseAreaArgs.
 */
using ValraVo.TrackArea.Events;

namespace ValraVo.TrackArea
{
    public class EventAreaArgs : BaseAreaArgs
    {
        public EventAreaArgs()
            : base()
        {
        }
    }
}
