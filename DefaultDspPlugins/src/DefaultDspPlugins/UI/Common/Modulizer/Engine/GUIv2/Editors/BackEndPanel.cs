/*
 * Hosts the editor's back-end toolbar across the top and the toolbox down the left side. On mobile
 * they are laid out in percentages, otherwise in pixels. IsInArea tells callers whether a point
 * lies in the free space outside both of them.
 */
using System;
using ValraVo.Graphics.Components;
using ValraVo.Graphics.GUI;
using SharpDepend.Datatypes;
using ValraVo.DspPlugins.Synthesizers.Nodesizer;

namespace DefaultDspPlugins.UI.Common.Modulizer.Engine.GUIv2.Editors
{
    class BackEndPanel : Panel
    {
        private BackendToolbar mToolbar;
        private ToolboxPanel mToolbox;

        public ToolboxPanel Toolbox { get { return mToolbox; } }
        public BackendToolbar Toolbar { get { return mToolbar; } }

        public BackEndPanel(BasicGuiManager manager, ModulizerTrackArea trackArea, ModulizerUIv2 modulizerUI, bool mobile)
            : base(manager)
        {
            this.BackgroundColor = Color.Transparent;

            mToolbar = new BackendToolbar(manager, trackArea, modulizerUI);
            mToolbar.BackgroundColor = Color.Gray;
            AddPart(mToolbar);

            mToolbox = new ToolboxPanel(manager,modulizerUI);
            mToolbox.BackgroundColor = Color.Gray;
            AddPart(mToolbox);

            // Percent sizes follow the parent by themselves, so no scale handler is needed. The
            // toolbar takes 100 by 6, and the toolbox starts at 6 and fills the remaining 94 of
            // the height at 15 wide.
            if (mobile)
            {
                mToolbar.DimensionInProcent = true;
                mToolbar.Width = 100d;
                mToolbar.Height = 6d;

                mToolbox.DimensionInProcent = true;
                mToolbox.Y = 6d;
                mToolbox.Width = 15d;
                mToolbox.Height = 94;
            }
            else
            {
                Events.OnScaleChanged += new Action(Events_OnScaleChanged);
            }
        }

        /// <summary>
        /// Recomputes the pixel layout on every rescale: a 32-pixel toolbar across the full width,
        /// and a 200-pixel-wide toolbox below it. For a panel 600 pixels high the toolbox is 568
        /// high.
        /// </summary>
        private void Events_OnScaleChanged()
        {
            mToolbar.Width = RealWidth;
            mToolbar.Height = 32;

            mToolbox.Y = mToolbar.Height;

            mToolbox.Width = 200;
            mToolbox.Height = RealHeight - mToolbar.Height;
        }

        internal bool IsInArea(double x, double y)
        {
            // True only when the point is over neither the toolbar nor the toolbox.
            return !mToolbar.IsMouseOver(x, y, 0) && !mToolbox.IsMouseOver(x, y, 0);
        }
    }
}
