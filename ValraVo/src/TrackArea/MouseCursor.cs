/*
 * Cursor shapes the track area can request through OnMouseCursorChange.
 */
namespace ValraVo.TrackArea
{
	public enum MouseCursor
	{
		Normal,
		ArrowLeftRight,
		ArrowAll,
		Stop,
		Pen
	}
}
