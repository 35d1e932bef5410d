/*
 * Holds shared color values for the interface as static readonly fields, so they cannot be
 * reassigned after the class is initialized.
 */
using SharpDepend.Datatypes;

namespace ValraVo.Resources
{
    public static class GlobalColors
    {
        /// <summary>
        /// Grid1 to Grid3 step down by 30 per channel, 76 then 46 then 26, giving three shades of
        /// the same gray.
        /// </summary>
        public readonly static Color Grid1 = new Color(255, 76, 76, 76);
        public readonly static Color Grid2 = new Color(255, 46, 46, 46);
        public readonly static Color Grid3 = new Color(255, 26, 26, 26);
        public readonly static Color SelectorColor = new Color(105, 255, 127, 66);
        public readonly static Color DisabledColor = new Color(88, 255, 255, 255);
        public readonly static Color ColumnColor1 = new Color(90, 24, 25, 26);
        public readonly static Color RowColor1 = new Color(255, 14, 15, 16);
        public readonly static Color TimelineColor = new Color(255, 180, 200, 255);
        public readonly static Color TimelinePermanentColor = new Color(255, 30, 255, 30);
        /// <summary>
        /// Same values as TimelinePermanentColor except the first component, which is 50 instead of
        /// 255.
        /// </summary>
        public readonly static Color TimelinePermanentIdleColor = new Color(50, 30, 255, 30);
        /// <summary>
        /// NoteWhite has exactly the same values as RowColor1.
        /// </summary>
        public readonly static Color NoteWhite = new Color(255, 14, 15, 16);
        public readonly static Color NoteBlack = new Color(255, 4, 5, 6);
        public readonly static Color NoteLine = new Color(255, 27, 27, 27);
        public readonly static Color BaseAudioColor = new Color(255, 197, 230, 255);
        public readonly static Color RedMarkedButton = new Color(255, 127, 57, 27);

        /// <summary>
        /// Gets the color of the button.
        /// </summary>
        /// <value>
        /// The color of the button.
        /// </value>
        public static Color ButtonColor
        {
            get
            {
                // Returns Grid2 itself, so the button color always matches the second grid shade.
                return Grid2;
            }
        }
    }
}
