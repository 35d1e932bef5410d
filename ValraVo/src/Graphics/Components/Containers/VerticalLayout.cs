using ValraVo.Graphics.EntityProperties;
using ValraVo.Graphics.GUI;
using SharpDepend;

namespace ValraVo.Graphics.Components.Containers
{
    public class VerticalLayout : Panel
    {
        #region Initializing - Constructors
        /// <summary>
        /// A basic pixel element.
        /// </summary>
        /// <param name="engineCore">The LyaEngine object.</param>
        public VerticalLayout(BasicGuiManager engineCore)
            : this(engineCore, false)
        {
        }

        /// <summary>
        /// A basic pixel element.
        /// </summary>
        /// <param name="engineCore">The LyaEngine object.</param>
        /// <param name="isPart">Should this object be a child element (acts as an transparent lookup for this parent object).</param>
        public VerticalLayout(BasicGuiManager engineCore, bool isPart)
            : base(engineCore, isPart)
        {
        }
        #endregion

        public override void Render(IGraphicsDevice canvas, Parent parent)
        {
            var type = ActualDimension;
            double y = 0;
            double height = ActualHeight;
            double count = Components.Count;

            // Each child takes the remaining height divided by the children not yet placed. 300
            // high with three children gives 300/3, 200/2, 100/1, so each is 100. Every child must
            // be a Panel.
            foreach (Panel part in Components)
            {
                // Children are switched to absolute units and given this panel's full width.
                part.DimensionInProcent = false;
                part.Width = ActualWidth;
                part.Y = y;
                part.Height = height / count--;
                y = part.ActualY + part.ActualHeight;
                height = ActualHeight - y;
            }

            base.Render(canvas, parent);
        }
    }
}
