/*
 * UI for CustomWaveFormModule made of a single styled panel with no child components. Its layout
 * is a fixed string that does not depend on the module. The creation and teardown hooks do
 * nothing, so there is no event wiring to undo.
 */
using DefaultDspPlugins.UI.Common.Modulizer.Engine.GUIv2.FrontEndComponents;
using ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine;
using DefaultDspPlugins.Common.Modulizer.Engine.Modules.Waveforms;

namespace DefaultDspPlugins.UI.Common.Modulizer.Engine.GUI.Modules
{
	[ModuleUI(typeof(CustomWaveFormModule))]
	class CustomWaveformModuleUI : BaseModuleUI
	{
		public CustomWaveformModuleUI(BaseModule module) : base(module)
		{
		}

		/// <summary>
		/// Unlike the algorithm UI, no placeholder is substituted here.
		/// </summary>
		protected override string OnSetLayout(BaseModule module)
		{
			return @"
[ModuleUIPanel]
{
	Name = ModuleUIPanel333;
	[Properties]
	{
		ExpR = 0.1;
		ExpG = ifequal(truncate(truncate(X/4)%63),0,0.7,sin(X*0.01+X*0.01)*0.1+0.6);
		ExpB = ifequal(truncate(truncate(X/4)%63),0,0.6,sin(X*0.01+X*0.01)*0.1+0.5);
		Dimension procent = True;
		MinSize = 0 0;
		MaxSize = 10000000000 10000000000;
		Bg Color = 255 255 255 255;
		Overlay texture = NULL;
		Overlay texture color = 255 255 255 255;
		Name = ModuleUIPanel333;
		TagName = ;
		Position = 0 0 0;
		Rotation = 0 0 0;
		Scale = 100 100 0;
		Visible = True;
	}
}
";
		}

		protected override void OnUICreated(ModuleUIPanel uiPanel)
		{
		}

		protected override void OnUIDestoyed(ModuleUIPanel uiPanel)
		{
		}
	}
}
