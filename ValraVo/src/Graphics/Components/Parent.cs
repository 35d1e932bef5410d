/*
 * Holds a control's accumulated position and size plus a separate clip rectangle in the Sect
 * fields. FromPanel seeds both from a starting panel, AddPanel offsets the position for each
 * nested panel, and SetIntersect replaces the clip.
 */
using SharpDepend.Datatypes;

namespace ValraVo.Graphics.Components {
    /// <summary>
    /// All of the structures holding information about controls
    /// </summary>

    public struct Parent {
        /// <summary>
        /// Nothing here assigns Default, so it holds all zeros and a null OwnerPanel.
        /// </summary>
        public static readonly Parent Default;
        public double X, Y;
        public double Width, Height;

        public double SectX, SectY;
        public double SectWidth, SectHeight;

        public Panel OwnerPanel;

        public void FromPanel(Panel panel) {
            X = panel.X;
            Y = panel.Y;
            Width = panel.Width;
            Height = panel.Height;

            SectX = X;
            SectY = Y;
            SectWidth = Width;
            SectHeight = Height;

            OwnerPanel = panel;
        }

        /// <summary>
        /// Resets the clip size to the full resolution, but leaves X, Y, SectX and SectY as they
        /// were.
        /// </summary>
        public void SetResolution(int width, int height) {
            Width = width;
            Height = height;

            SectWidth = Width;
            SectHeight = Height;
        }

        public void AddPanel(Panel panel) {
            // Position adds up while size is replaced, for example X 10 plus panel.X 5 gives 15,
            // and the Sect fields keep their earlier values.
            X += panel.X;
            Y += panel.Y;
            Width = panel.Width;
            Height = panel.Height;

            OwnerPanel = panel;
        }

        public void AddPanel(Panel panel, double x, double y, double width, double height) {
            X += x;
            Y += y;
            Width = width;
            Height = height;

            OwnerPanel = panel;
        }

        /// <summary>
        /// The rectangle is copied as given, with no intersection against the current clip computed
        /// here.
        /// </summary>
        public void SetIntersect(Vector4 rect) {
            SectX = rect.X;
            SectY = rect.Y;
            SectWidth = rect.Width;
            SectHeight = rect.Height;
        }
    }
}
