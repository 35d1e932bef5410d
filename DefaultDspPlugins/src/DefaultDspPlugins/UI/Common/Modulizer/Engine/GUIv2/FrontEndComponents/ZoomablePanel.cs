/*
 * Shows one content panel as a square centred inside this panel, and resizes it whenever this
 * panel is rescaled or the content is replaced.
 */
using System;
using ValraVo.Graphics.Components;
using ValraVo.Graphics.GUI;
using SharpDepend.Datatypes;

namespace DefaultDspPlugins.UI.Common.Modulizer.Engine.GUIv2.FrontEndComponents
{
    public class ZoomablePanel : Panel
    {
        private Panel mContent;

        public Panel Content
        {
            get { return mContent; }
            set
            {
                // Replacing the content removes the old panel first and lays out the new one
                // straight away instead of waiting for the next rescale.
                if (mContent != value)
                {
                    if (mContent != null)
                        RemoveComponent(mContent);

                    mContent = value;
                    if (value != null)
                    {
                        AddComponent(value);
                        Events_OnScaleChanged();
                    }
                }
            }
        }
        
        public ZoomablePanel(BasicGuiManager engineCore):base(engineCore)
        {
            this.BackgroundColor = Color.Black;
            this.Events.OnScaleChanged += new Action(Events_OnScaleChanged);
        }

        private void Events_OnScaleChanged()
        {
            if (mContent == null)
                return;
            // The content switches to pixel sizes because its position and size are computed here
            // in real pixels.
            mContent.DimensionInProcent = false;

            // The square's side is the smaller real dimension. For an 800 by 600 panel the side is
            // 600, placed at X = 400 - 300 = 100 and Y = 0.
            double smaller  =RealWidth>RealHeight? RealHeight: RealWidth;

            mContent.X = RealWidth*0.5 - smaller*0.5 ;
            mContent.Y = RealHeight * 0.5 - smaller * 0.5;

            mContent.Width = smaller;
            mContent.Height = smaller;
        }

        public override bool OnMouseDown(double x, double y, int id)
        {
            // Every mouse-down is reported as not handled.
            return false;
        }
    }
}
