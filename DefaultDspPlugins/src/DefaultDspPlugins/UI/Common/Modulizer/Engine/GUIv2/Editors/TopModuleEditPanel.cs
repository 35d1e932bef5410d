/*
 * Holds one button that switches the front-end visibility of the module given through SetModule
 * and labels it Public or Private. Clicks read and write that visibility through the
 * ModulizerUIv2's FrontEnd, so SetModule must come before the first click. The button's width is
 * reset to the panel's RealWidth on every scale change.
 */
using ValraVo.DspPlugins.Synthesizers.Nodesizer;
using ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine;
using ValraVo.Graphics;
using ValraVo.Graphics.Components;
using ValraVo.Graphics.GUI;
using ValraVo.Touch.Events;

namespace DefaultDspPlugins.UI.Common.Modulizer.Engine.GUIv2.Editors
{
    class TopModuleEditPanel : Panel
    {
        ModulizerUIv2 mModulizerUI;
        BaseModule mModule;
        Button mInternally;

        public TopModuleEditPanel(BasicGuiManager engineCore, ModulizerUIv2 modulizerUI)
            : base(engineCore)
        {
            this.mModulizerUI = modulizerUI;
            Events.OnScaleChanged += Events_OnScaleChanged;
            mInternally = FrontEndPanel.GetBaseButton(engineCore);
            mInternally.DimensionInProcent = false;
            mInternally.Width = 45;
            mInternally.Height = 32;
            mInternally.OnClicked += MInternally_OnClicked;
            this.AddComponent(mInternally);
        }

        void Events_OnScaleChanged()
        {
            // The button uses absolute sizes, so it is resynced here to span the panel's current
            // real width.
            mInternally.Width = RealWidth;
        }

        void MInternally_OnClicked(object sender, double x, double y, int id)
        {
            var visible = mModulizerUI.FrontEnd.GetVisibility(mModule);
            mModulizerUI.FrontEnd.SetVisibility(mModule, !visible);
            UpdateLabels();
        }

        private void UpdateLabels()
        {
            // Unlike the list rows, "Private" here means the FrontEnd reports the module as not
            // visible.
            if (!mModulizerUI.FrontEnd.GetVisibility(mModule)) this.mInternally.Label.Text = "Private";
            else this.mInternally.Label.Text = "Public";
        }

        internal void SetModule(BaseModule module)
        {
            this.mModule = module;
            UpdateLabels();
        }

    }    
}
