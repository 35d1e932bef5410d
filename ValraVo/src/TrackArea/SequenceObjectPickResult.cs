/*
 * The part of a sequence object hit by a pick, or none.
 */
namespace ValraVo.TrackArea
{
	public enum SequenceObjectPickResult
	{
		None,
		Left,
		Middle,
		Right,
        Point
	}
}
