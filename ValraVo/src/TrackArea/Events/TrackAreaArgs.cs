/*
 * Mouse event data for the track area; it adds nothing to the base fields.
 */
namespace ValraVo.TrackArea.Events
{
    public class TrackAreaArgs : BaseAreaArgs
    {

    }
}
