using System.Linq;

namespace ValraVo.Graphics.Layouts
{
    /// <summary>
    /// Each member's summary says which way the splitter spans the area and which way it moves.
    /// </summary>
    public enum SeparateLayoutOrientation
    {
        /// <summary>
        /// This mode makes the splitter to fill
        /// the area from top to bottom, moving 
        /// to the left or to the right.
        /// </summary>
        Vertical,

        /// <summary>
        /// This mode makes the splitter fill the area
        /// from left to right, moving up or down.
        /// </summary>
        Horizontal
    }
}
