/*
 * Supplies the fixed layout for Parameter1Module, which is chosen through the ModuleUI attribute.
 * The layout is one dial that fills the whole panel, is bound to the module's first parameter
 * (DspParameter = 0) and shows the module name as its text. The create and destroy hooks are empty
 * because this UI tracks no controls.
 */
using System;
using DefaultDspPlugins.UI.Common.Modulizer.Engine.GUIv2.FrontEndComponents;
using ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine;
using ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.Modules.GUI;

namespace DefaultDspPlugins.UI.Common.Modulizer.Engine.GUI.Modules
{
    [ModuleUI(typeof(Parameter1Module))]
    class Parameter1ModuleUI : BaseModuleUI
    {
        public Parameter1ModuleUI(BaseModule module) : base(module)
        {

        }

        protected override string OnSetLayout(BaseModule module)
        {
            // ExpR is a plain number, but ExpG and ExpB are formulas in X.
            // ModuleUIPanel.InvalidateExpression reads these with double.Parse, which throws on
            // them, so this panel's tint takes that method's fallback colour.
            string dimensions = @"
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
    [Components]
    {
        [Dial]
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
				Bg Color = 0 0 0 0;
				Texture = NULL;
				Overlay texture = NULL;
				Overlay texture color = 255 255 255 255;
				Name = LabelName;
				TagName = ;
				Position = 0 0 0;
				Rotation = 0 0 0;
				Scale = 100 100 0;
				Visible = True;
                DspParameter = 0;
			}
		}
    }
}
";

            dimensions = dimensions.Replace("{Name}", module.Name);

            return dimensions;
        }

        protected override void OnUICreated(ModuleUIPanel uiPanel)
        {
        }

        protected override void OnUIDestoyed(ModuleUIPanel uiPanel)
        {
        }
    }
}
