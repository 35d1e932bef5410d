/*
 * UI for CustomAlgorithmModule that shows a label and a textbox holding the module's algorithm
 * text, and writes every textbox edit back to the module. The layout text is built while the base
 * class parses it, with the current algorithm substituted in. Once the panel exists, the textbox
 * is found by its tag and its change event is wired, and teardown undoes that wiring.
 */
using DefaultDspPlugins.UI.Common.Modulizer.Engine.GUIv2.FrontEndComponents;
using SharpDepend.Datatypes;
using SharpDepend.Storage.DataFormats;
using System;
using ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine;
using ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.Modules.HighLevel;
using ValraVo.Graphics.Components;
using ValraVo.Graphics.GUI;

namespace DefaultDspPlugins.UI.Common.Modulizer.Engine.GUI.Modules
{
	[ModuleUI(typeof(CustomAlgorithmModule))]
	class CustomAlgorithmModuleUI : BaseModuleUI
	{
		CustomAlgorithmModule mAlgorithmModule;
		Textbox mTextbox;
		public CustomAlgorithmModuleUI(BaseModule module) : base(module)
		{
		}
		protected override string OnSetLayout(BaseModule module)
		{
			// Cached here because this method runs from the base constructor, before this class's
			// constructor body.
			mAlgorithmModule = (CustomAlgorithmModule)Module;
			string algorithm = @"
[ModuleUIPanel]
{
	Name = ModuleUIPanel333;
	[Properties]
	{
		ExpR = ifequal(truncate(truncate(X/4)%63),0,0.7,sin(X*0.01+X*0.01)*0.1+0.6);
		ExpG = 0.1;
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
    [Components]
    {
        [Label]
		{
			Name = LabelName;
			[Properties]
			{
				Text = Algorithm:;
				Text color = 255 255 255 255;
				Text size = 16;
				Text auto = True;
				Dimension procent = True;
				MinSize = 0 0;
				MaxSize = 1E+10 1E+10;
				Bg Color = 255 0 0 0;
				Texture = NULL;
				Overlay texture = NULL;
				Overlay texture color = 255 255 255 255;
				Name = LabelName;
				Position = 0 20 0;
				Rotation = 0 0 0;
				Scale = 100 20 0;
				Visible = True;
			}
		}
        [Textbox]
		{
			Name = LabelName;
			[Properties]
			{
				Text = {Name};
				Text color = 255 255 255 255;
				Text size = 16;
				Text auto = True;
				Dimension procent = True;
				MinSize = 0 0;
				MaxSize = 1E+10 1E+10;
				Bg Color = 0 0 0 255;
				Texture = NULL;
				Overlay texture = NULL;
				Overlay texture color = 255 255 255 255;
				Name = LabelName;
				TagName = AlgorithmTextbox;
				Position = 0 40 0;
				Rotation = 0 0 0;
				Scale = 100 20 0;
				Visible = True;
			}
		}
    }
}
";
			// The {Name} placeholder in the textbox's Text property is replaced with the current
			// algorithm, so the textbox opens showing it.
			return algorithm.Replace("{Name}", mAlgorithmModule.Algorithm);
		}
		protected override void OnUICreated(ModuleUIPanel uiPanel)
		{
			// Relies on the TagName AlgorithmTextbox set in the layout above; renaming either side
			// breaks the lookup.
			mTextbox = uiPanel.FindByTag<Textbox>("AlgorithmTextbox");
			mTextbox.OnTextChanged += MTextbox_OnTextChanged;
		}
		protected override void OnUIDestoyed(ModuleUIPanel uiPanel)
		{
			// Expects OnUICreated to have run first, since it reads the textbox found there.
			mTextbox.OnTextChanged -= MTextbox_OnTextChanged;
			mTextbox = null;
		}

		private void MTextbox_OnTextChanged(string text)
		{
			mAlgorithmModule.Algorithm = text;
		}
	}
}
