/*
 * Editing tools for the track area, with None meaning no tool.
 */
namespace ValraVo.TrackArea
{
    public enum ToolButton
    {
        None,
        Selector,
        Pen,
        Brush,
        Erase,
        Zoom,
        QuickRecord,
        Pan
    }
}
