using ValraVo.Graphics.EntityProperties;
using ValraVo.Graphics.GUI;
using SharpDepend;

namespace ValraVo.Graphics.Components.Containers
{
    public class HorizontalLayout : Panel
    {
        #region Initializing - Constructors
        /// <summary>
        /// A basic pixel element.
        /// </summary>
        /// <param name="engineCore">The LyaEngine object.</param>
        public HorizontalLayout(BasicGuiManager engineCore)
            : this(engineCore, false)
        {
        }

        /// <summary>
        /// A basic pixel element.
        /// </summary>
        /// <param name="engineCore">The LyaEngine object.</param>
        /// <param name="isPart">Should this object be a child element (acts as an transparent lookup for this parent object).</param>
        public HorizontalLayout(BasicGuiManager engineCore, bool isPart)
            : base(engineCore, isPart)
        {
        }
        #endregion

        public override void Render(IGraphicsDevice canvas, Parent parent)
        {
            var type = ActualDimension;
            double x = 0;
            double width = ActualWidth;
            double count = Components.Count;

            // Each child takes the remaining width divided by the children not yet placed. 300
            // wide with three children gives 300/3, 200/2, 100/1, so each is 100. Every child must
            // be a Panel.
            foreach (Panel part in Components)
            {
                // Children are switched to absolute units and given this panel's full height.
                part.DimensionInProcent = false;
                part.Height = ActualHeight;
                part.X = x;
                part.Width = width / count--;
                x = part.ActualX + part.ActualWidth;
                width = ActualWidth - x;
            }

            base.Render(canvas, parent);
        }
    }
}
