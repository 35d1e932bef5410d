/*
 * Builds a dark panel with a second, translucent grey panel attached as a part, sized in percent
 * to span the full width and half the height.
 */
using ValraVo.Graphics.GUI;
using SharpDepend.Datatypes;

namespace ValraVo.Graphics.Components
{
    public sealed class ShinePanel : Panel
    {
        private Panel m_shine;
        public ShinePanel (BasicGuiManager engineCore)
            : this(engineCore, false)
        {
        }

        public ShinePanel(BasicGuiManager engineCore, bool isPart)
            : base(engineCore, isPart)
        {
            this.BackgroundColor = new Color(20, 30, 40);
            this.m_shine = new Panel(engineCore, true);
            // Set so the 100 and 50 below are read as percentages.
            this.m_shine.DimensionInProcent = true;
            this.m_shine.Width = 100d;
            this.m_shine.Height = 50d;
            // The fourth value of 50 makes the overlay translucent over the dark background.
            this.m_shine.BackgroundColor = new Color(99, 99, 99, 50);

            this.AddPart(m_shine);
        }
    }
}
