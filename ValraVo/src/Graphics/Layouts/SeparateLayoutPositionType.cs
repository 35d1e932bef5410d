/*
 * Whether a split layout position is given as a percentage or in absolute pixels.
 */
namespace ValraVo.Graphics.Layouts
{
    public enum SeparateLayoutPositionType
    {
        Percent,
        AbsolutePixels
    }
}
