/*
 * Side panel showing one of three overlapping views under a heading label, all at Y 5% and height
 * 95% of the panel. With no module selected it lists the available module types, sorted, for
 * SelectedModule to report. With a module selected it lists that module's inputs, parameters and
 * outputs as edit items. A top module also shows the top-module edit panel, and the property list
 * moves down to make room. SetModuleForEdit switches the views by toggling their visibility.
 */
using System;
using System.Collections.Generic;
using SharpDepend.Datatypes;
using SoundEngine3.AudioContent;
using SoundEngine3.DspPlugins.Meta;
using ValraVo.DspPlugins.Synthesizers.Nodesizer;
using ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine;
using static ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.ModulesRegistration;
using ValraVo.Graphics.Components;
using ValraVo.Graphics.GUI;
using Panel = ValraVo.Graphics.Components.Panel;

namespace DefaultDspPlugins.UI.Common.Modulizer.Engine.GUIv2.Editors
{
    internal class ToolboxPanel : Panel
    {
        private ModulizerUIv2 mModulizerUI;
        /// <summary>
        /// Forces the first SetModuleForEdit call to run even when its argument equals the initial
        /// null field.
        /// </summary>
        private bool mFirstEditTimePassed;
        private Label mLabel;
        private Listbox moduleList;
        private BaseModule mModuleForEdit;
        private Listbox mSelectedModuleProperties;
        private TopModuleEditPanel mTopModuleEditPanel;

        public ToolboxPanel(BasicGuiManager engineCore, ModulizerUIv2 modulizerUI) : base(engineCore)
        {
            mModulizerUI = modulizerUI;
            CreateItemsPanel();
        }

        public void SetModuleForEdit(BaseModule module)
        {
            // Reselecting the same module is ignored so the property list isn't rebuilt.
            if (mModuleForEdit == module && mFirstEditTimePassed)
                return;

            mFirstEditTimePassed = true;
            // The top panel is detached from its module before every switch; only the top-module
            // branch reattaches it.
            mTopModuleEditPanel.SetModule(null);
            mModuleForEdit = module;

            if (module == null)
            {
                mLabel.Text = "Available modules:";
                moduleList.Visible = true;
                mSelectedModuleProperties.Visible = false;
                mTopModuleEditPanel.Visible = false;
                return;
            }


            if (module.IsTopModule())
            {
                mLabel.Text = "Selected top module:";
                mTopModuleEditPanel.Visible = true;
                mTopModuleEditPanel.SetModule(module);
                // Values are percent of the panel height; 15 leaves room for the top-module panel
                // above the list.
                mSelectedModuleProperties.Y = 15;
            }
            else
            {
                mLabel.Text = "Selected module:";
                mTopModuleEditPanel.Visible = false;
                mSelectedModuleProperties.Y = 5;
            }
            moduleList.Visible = false;
            mSelectedModuleProperties.Visible = true;

            UpdateModuleInfo();
        }

        /// <summary>
        /// Rebuilds items in order: inputs, then parameters, then outputs.
        /// </summary>
        private void UpdateModuleInfo()
        {
            mSelectedModuleProperties.Clear();
            // Resetting the shared toggle makes the alternating item colours start the same way on
            // every rebuild.
            ParameterEditItem.ToggleNextColor = false;

            foreach (ModuleInput input in mModuleForEdit.Inputs)
            {
                ParameterEditItem pI = new ParameterEditItem(EngineCore, mModulizerUI, input);
                mSelectedModuleProperties.AddItem(pI);
            }

            foreach (ParameterProperties parameter in mModuleForEdit.Parameters)
            {
                // Parameters that are not ModuleParameter are passed as null.
                ParameterEditItem pI = new ParameterEditItem(EngineCore, mModulizerUI, parameter as ModuleParameter);
                mSelectedModuleProperties.AddItem(pI);
            }

            foreach (ModuleOutput output in mModuleForEdit.Outputs)
            {
                ParameterEditItem pI = new ParameterEditItem(EngineCore, mModulizerUI, output);
                mSelectedModuleProperties.AddItem(pI);
            }         
        }

        private void CreateItemsPanel()
        {
            mLabel = new Label(EngineCore) { Y = 2, Height = 2.5, AutoSize = true, DimensionInProcent = true, Width = 100 };
            AddComponent(mLabel);


            InitAvailableModules();
            InitSelectedModule();
            InitmTopModuleEditPanel();
        }

        private void InitAvailableModules()
        {
            moduleList = new Listbox(EngineCore);

            moduleList.SetBackgroundColor(new Color(80, 40, 40, 40));
            moduleList.DimensionInProcent = true;
            moduleList.Width = 100;
            moduleList.Y = 5;
            moduleList.Height = 95;
            moduleList.BackgroundColor = new Color(100, 30, 30, 30);


            // Sorting a copy leaves the registration list's order unchanged; the order comes from
            // ModuleInfo's default comparison.
            List<ModuleInfo> modules = new List<ModuleInfo>(Modules);
            modules.Sort();

            foreach (ModuleInfo mI in modules)
            {
                // Each item stores the module type as its object; SelectedModule casts it back.
                ListboxItem li = new ListboxItem(EngineCore, mI.Display, mI.ModuleType);
                li.ItemPanel.Height = 23;
                moduleList.AddItem(li);
            }

            AddComponent(moduleList);
        }

        private void InitSelectedModule()
        {
            mSelectedModuleProperties = new Listbox(EngineCore);

            mSelectedModuleProperties.SetBackgroundColor(new Color(80, 40, 40, 40));
            mSelectedModuleProperties.DimensionInProcent = true;
            mSelectedModuleProperties.Width = 100;
            mSelectedModuleProperties.Y = 5;
            mSelectedModuleProperties.Height = 95;

            AddComponent(mSelectedModuleProperties);
        }
        
        private void InitmTopModuleEditPanel()
        {
            mTopModuleEditPanel = new TopModuleEditPanel(EngineCore, mModulizerUI);
            mTopModuleEditPanel.SetBackgroundColor(new Color(80, 40, 40, 40));
            mTopModuleEditPanel.DimensionInProcent = true;
            mTopModuleEditPanel.Width = 100;
            mTopModuleEditPanel.Y = 5;
            mTopModuleEditPanel.Height = 95;
            AddComponent(mTopModuleEditPanel);
        }

        /// <summary>
        /// Type of the highlighted entry in the available-modules list, or null when nothing is
        /// selected.
        /// </summary>
        public Type SelectedModule
        {
            get
            {
                ListboxItem selectedListBoxItem = moduleList.GetSelectedItem();
                if (selectedListBoxItem == null)
                    return null;

                return (Type)selectedListBoxItem.ItemObject;
            }
        }
    }
}
