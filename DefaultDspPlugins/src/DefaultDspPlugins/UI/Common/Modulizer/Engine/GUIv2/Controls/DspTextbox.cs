/*
 * A parameter control that hosts a textbox filling 100% of its panel and does no redraw on value
 * changes, so only the base class parameter sync takes effect.
 */
using SoundEngine3.DspPlugins.Meta;
using ValraVo.Graphics.Components;
using ValraVo.Graphics.GUI;

namespace DefaultDspPlugins.UI.Common.Modulizer.Engine.GUIv2.Controls
{
    internal class DspTextbox : BaseModulizerControl
    {
        private Textbox mTextbox;


        public DspTextbox(BasicGuiManager engineCore) : base(engineCore)
        {
            mTextbox = new Textbox(engineCore);
            mTextbox.DimensionInProcent = true;
            mTextbox.Width = 100;
            mTextbox.Height = 100;
            AddPart(mTextbox);
        }

        protected override void OnValueUpdated()
        {
        }

    }
}
