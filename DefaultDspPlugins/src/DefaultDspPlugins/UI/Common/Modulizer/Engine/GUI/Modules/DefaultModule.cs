/*
 * Builds the layout text for a module panel: one label across the top with the module name, and
 * one dial per module parameter arranged in a grid below it. Afterwards it keeps each dial's
 * colour and visibility in step with its parameter. OnSetLayout returns the layout string. Once
 * the panel is built from that string, OnUICreated collects the panel's controls into a list that
 * Refresh walks, and OnUIDestoyed drops the list. The dial indices written here are positions in
 * the same parameter list that ModuleUIPanel uses when binding controls (the visible parameters
 * for a GroupModule), so both places must choose parameters the same way.
 */
using DefaultDspPlugins.UI.Common.Modulizer.Engine.GUIv2.Controls;
using DefaultDspPlugins.UI.Common.Modulizer.Engine.GUIv2.FrontEndComponents;
using SharpDepend;
using SharpDepend.Datatypes;
using SharpDepend.Utils;
using SoundEngine3.AudioContent;
using SoundEngine3.DspPlugins.Meta;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine;
using ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.Modules.GUI;
using ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.Modules.Container;
using Math = SharpDepend.Utils.Math;

namespace DefaultDspPlugins.UI.Common.Modulizer.Engine.GUI.Modules
{
    public class DefaultModule : BaseModuleUI
    {
        /// <summary>
        /// Filled by OnUICreated and set to null by OnUIDestoyed, so Refresh depends on the UI
        /// currently existing.
        /// </summary>
        private List<BaseModulizerControl> controls;

        public DefaultModule(BaseModule module) : base(module)
        {

        }

        protected override string OnSetLayout(BaseModule module)
        {
            StringBuilder newControls = new StringBuilder();
            IList<ParameterProperties> parameters = ((ParameterizedAudioInstance)module).Parameters;
            // A GroupModule exposes only its visible parameters, so each dial's index refers to
            // this filtered list and not to the full Parameters list.
            if (module is GroupModule) parameters = ((module as GroupModule).GetVisibleParameters());
            if (parameters.Count > 0)
            {
                int columnCount, rowCount;
                Math.GetOptimizedGrid(parameters.Count, out rowCount, out columnCount);

                // The label fills the top 10 percent of the panel (Scale 100 10), so the dials
                // share the remaining 90 percent. These are percentages because every template
                // sets Dimension procent.
                double sizeX = 100d / ((double)columnCount);
                double sizeY = 90d / ((double)rowCount);


                for (int i = 0; i < parameters.Count; i++)
                {
                    var parameter = parameters[i];
                    // With 3 columns and 2 rows, sizeX is 33.3 and sizeY is 45. Parameter 4 lands
                    // in column 4 % 3 = 1 and row 4 / 3 = 1, which puts it at x = 33.3 and y = 45
                    // + 10 = 55, just below the label.
                    double xServer = 100d / ((double)columnCount) * (i % columnCount);
                    double yServer = 90d / ((double)rowCount) * (i / columnCount) + 10d;
                    string str = @"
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
				Position = {px} {py} 0;
				Rotation = 0 0 0;
				Scale = {sx} {sy} 0;
				Visible = True;
                DspParameter = {i};
			}
		}
";
                    str = str.Replace("{px}", xServer.ToString());
                    str = str.Replace("{py}", yServer.ToString());
                    str = str.Replace("{sy}", sizeY.ToString());
                    str = str.Replace("{sx}", sizeX.ToString());
                    // Each dial's {Name} is substituted here, before the dial text goes into the
                    // outer layout, and the index suffix keeps dial texts apart even when
                    // parameters share a label.
                    str = str.Replace("{Name}", parameter.Label + "_" + Math.ToStringFast(i));
                    str = str.Replace("{i}", Math.ToStringFast(i));
                    newControls.AppendLine(str);
                }

            }
            string serverlayout = @"
[ModuleUIPanel]
{
	Name = ModuleUIPanel333;
	[Properties]
	{
		ExpR = 0.8;
		ExpG = 0.8;
		ExpB = 0.8;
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
				Scale = 100 10 0;
				Visible = True;
			}
		}
{Dials}
    }
}
";
            serverlayout = serverlayout.Replace("{Dials}", newControls.ToString());
            // This runs after {Dials} has been filled; because the dial names were already
            // substituted, only the top label's {Name} is left to receive the module name.
            serverlayout = serverlayout.Replace("{Name}", module.Name);
            return serverlayout;
        }

        protected override void OnUICreated(ModuleUIPanel uiPanel)
        {
            // LoadStructure raises this hook before it calls Refresh, so the list already exists
            // by the first Refresh.
            controls = uiPanel.FindAll<BaseModulizerControl>();
        }

        public override void Refresh()
        {
            // Each control bound to a parameter first gets a transparent background. A parameter
            // that is not internally visible keeps its control shown. One that is internally
            // visible is shown on red, unless its module is the top module and is not rendered in
            // the track area, in which case the control is hidden. Controls with no parameter are
            // marked pink.
            foreach (var control in controls)
            {
                if (control.CurrentParameter != null)
                {
                    control.BackgroundColor = Color.Transparent;

                    var _IsTopModule = (control.CurrentParameter as ModuleParameter).Module.IsTopModule();
                    var _IsRenderInTrackArea = (control.CurrentParameter as ModuleParameter).Module._IsRenderInTrackArea;
                    
                    if ((control.CurrentParameter as ModuleParameter).InternallyVisible == false)
                    {
                        if (_IsTopModule == false)
                        {
                            control.Visible = true;
                        }
                        else
                        {
                            control.Visible = true;
                        }
                    }
                    else
                    {
                        if (_IsTopModule == false || _IsRenderInTrackArea == true)
                        {
                            control.BackgroundColor = Color.Red;
                            control.Visible = true;
                        }
                        else
                        {
                            control.Visible = false;
                        }
                    }
                }
                else
                {
                    control.BackgroundColor = Color.Pink;
                }
            }
        }

        protected override void OnUIDestoyed(ModuleUIPanel uiPanel)
        {
            // On a reload, LoadStructure raises this before rebuilding, and OnUICreated then
            // gathers a fresh list.
            controls.Clear();
            controls = null;
        }
    }
}
