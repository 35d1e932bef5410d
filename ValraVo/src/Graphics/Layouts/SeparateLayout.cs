/*
 * Splits a panel between two child panels placed side by side. Position gives the split either as
 * a fraction of the width or, for any other position type, as an absolute width, and Flipped
 * measures it from the far edge. UpdateLayout writes X, Y, width and height into FirstPanel and
 * SecondPanel. Setting the panels, Orientation or Position only stores them, so UpdateLayout must
 * run for a change to show. Only the horizontal orientation is laid out.
 */
using ValraVo.Graphics.Components;
using ValraVo.Graphics.GUI;

namespace ValraVo.Graphics.Layouts
{
    public struct SeparateLayoutPosition
    {
        /// <summary>
        /// An even split: the fraction 0.5 gives each panel half the width.
        /// </summary>
        public static readonly SeparateLayoutPosition Middle = new SeparateLayoutPosition()
        {
            PositionType = SeparateLayoutPositionType.Percent,
            SeparatePosition = 0.5
        };

        public SeparateLayoutPositionType PositionType { get; set; }
        /// <summary>
        /// A fraction from 0 to 1 in Percent mode, since it is multiplied by 100; in other modes, a
        /// width in the same units as RealWidth.
        /// </summary>
        public double SeparatePosition { get; set; }
        /// <summary>
        /// If true, the lesser part will be after the mediane.
        /// </summary>
        public bool Flipped { get; set; }
    }

    public class SeparateLayout : Panel
    {
        private Panel mFirstPanel;
        private Panel mSecondPanel;

        public Panel FirstPanel
        {
            get { return mFirstPanel; }
            set
            {
                mFirstPanel = value;
            }
        }

        public Panel SecondPanel
        {
            get { return mSecondPanel; }
            set
            {
                mSecondPanel = value;
            }
        }

        public SeparateLayoutOrientation Orientation { get; set; }
        public SeparateLayoutPosition Position { get; set; }

        public SeparateLayout(BasicGuiManager engineCore)
            : base(engineCore)
        { }

        internal void UpdateLayout()
        {
            var w = RealWidth;
            var h = RealHeight;
            var pos = Position;
            // Other orientations leave both panels as they are.
            if (Orientation == SeparateLayoutOrientation.Horizontal)
            {
                if (pos.PositionType == SeparateLayoutPositionType.Percent)
                {
                    // SeparatePosition 0.3 gives 30: the first panel is 30 percent wide and the
                    // second starts at 30 with width 70. Flipped, the split moves to 70.
                    double actualPosition = 100.0 * pos.SeparatePosition;
                    if (pos.Flipped)
                        actualPosition = 100.0 - actualPosition;
                    if (mFirstPanel != null)
                    {
                        mFirstPanel.DimensionInProcent = true;
                        mFirstPanel.Y = 0;
                        mFirstPanel.X = 0;
                        mFirstPanel.Width = actualPosition;
                        mFirstPanel.Height = 100.0;
                    }
                    if (mSecondPanel != null)
                    {
                        mSecondPanel.DimensionInProcent = true;
                        mSecondPanel.Y = 0;
                        mSecondPanel.X = actualPosition;
                        mSecondPanel.Width = 100.0 - actualPosition;
                        mSecondPanel.Height = 100.0;
                    }
                }
                else
                {
                    // With a width of 400 and SeparatePosition 100, the first panel is 100 wide
                    // and the second starts at 100 with width 300. Flipped, the first becomes 300
                    // wide and the second 100.
                    var projection1 = pos.SeparatePosition;

                    if (pos.Flipped)
                        projection1 = w - projection1;
                    var projection2 = w - projection1;
                    if (mFirstPanel != null)
                    {
                        mFirstPanel.DimensionInProcent = false;
                        mFirstPanel.Y = 0;
                        mFirstPanel.X = 0;
                        mFirstPanel.Width = projection1;
                        mFirstPanel.Height = h;
                    }
                    if (mSecondPanel != null)
                    {
                        mSecondPanel.DimensionInProcent = false;
                        mSecondPanel.Y = 0;
                        mSecondPanel.X = projection1;
                        mSecondPanel.Width = projection2;
                        mSecondPanel.Height = h;
                    }
                }
            }
        }
    }
}
