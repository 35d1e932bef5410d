/*
 * Lays out the editor UIs of synthesizer modules on a zoomable grid whose positions and sizes are
 * percentages of the content panel. AddModule picks the UI class registered for the module's exact
 * runtime type, falling back to DefaultModule, and builds a ModuleUIPanel for it. Protected
 * modules get only that panel; the others are wrapped with an edit button, placed on the content
 * and marked visible. UpdateLayout places every visible module that has a rendered parameter,
 * either at the UI's own Row and Column or, with AutoGrid, packed in order into an optimized grid.
 * SaveModuleUIPanels and LoadModuleUIPanels store and restore each unprotected panel's layout and
 * visibility under its module ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValraVo.Graphics.GUI;
using ValraVo.Graphics.Components;
using ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine;
using ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.Modules.Container;
using DefaultDspPlugins.UI.Common.Modulizer.Engine.GUI;
using ValraVo.DspPlugins.Synthesizers.Nodesizer;
using SharpDepend.Datatypes;
using ValraVo.Touch.Events;
using ValraVo.Resources;
using DefaultDspPlugins.UI.Common.Modulizer.Engine.GUI.Modules;
using DefaultDspPlugins.UI.Common.Modulizer.Engine.GUIv2.FrontEndComponents;

namespace DefaultDspPlugins.UI.Common.Modulizer.Engine.GUIv2.Editors
{
    public class FrontEndPanel : ZoomablePanel
    {
        /// <summary>
        /// Inner panel set as this panel's Content; each unprotected module's wrapper is added to
        /// it as a part.
        /// </summary>
        private Panel mContent;

        /// <summary>
        /// When true, UpdateLayout ignores Rows, Columns and each UI's Row and Column, and packs
        /// modules in the order of mVisibleModules; the constructor turns it on.
        /// </summary>
        public bool AutoGrid { get; set; }

        /// <summary>
        /// Maps a module type to the UI type registered for it; lookups use the exact runtime type,
        /// so a subclass of a registered module type gets DefaultModule.
        /// </summary>
        private Dictionary<Type, Type> mModulesUIMaps = new Dictionary<Type,Type>();
        /// <summary>
        /// Holds the panel of every added module, protected or not.
        /// </summary>
        private Dictionary<BaseModule, ModuleUIPanel> mModules = new Dictionary<BaseModule,ModuleUIPanel>();
        /// <summary>
        /// Holds wrappers for unprotected modules only, so SetVisibility throws for protected ones.
        /// </summary>
        private Dictionary<BaseModule, ModuleUIPanelWrapped> mModules2 = new Dictionary<BaseModule, ModuleUIPanelWrapped>();
        /// <summary>
        /// Holds unprotected UIs only; IsProtected treats absence from this map as protected.
        /// </summary>
        private Dictionary<BaseModuleUI, ModuleUIPanel> mModulesUI = new Dictionary<BaseModuleUI,ModuleUIPanel>();

        /// <summary>
        /// Ordered unprotected panels; this order is the save order that LoadModuleUIPanels walks
        /// by index.
        /// </summary>
        private List<ModuleUIPanel> mModuleUIPanels = new List<ModuleUIPanel>();

        private int mRows = 4;
        public int Rows { get { return mRows; } set { mRows = value; UpdateLayout(); } }

        private int mColumns = 4;
        /// <summary>
        /// Also divides mNextUIPosition in AddModule; changing it does not move slots that were
        /// already assigned.
        /// </summary>
        public int Columns { get { return mColumns; } set { mColumns = value; UpdateLayout(); } }

        /// <summary>
        /// Returns the live list, so changes made through it alter what gets saved and loaded.
        /// </summary>
        public IList<ModuleUIPanel> UIModules { get { return mModuleUIPanels; } }

        private ModulizerUIv2 mModulizerUI;

        public FrontEndPanel(BasicGuiManager engineCore, ModulizerUIv2 modulizerUI)
            : base(engineCore)
        {
            this.AutoGrid = true;
            this.mModulizerUI = modulizerUI;
            this.mContent = new Panel(engineCore);
            this.mContent.BackgroundColor = Color.DarkGray;
            this.Content = this.mContent;

            // Any change of zoom scale re-runs the layout.
            this.Events.OnScaleChanged += new Action(Events_OnScaleChanged);
            this.mFrontEndEditButton = GetEditButton(engineCore);
            // Tagging the front-end button with this panel sends its clicks down the Panel branch
            // of EditButton_OnMousePressing.
            this.mFrontEndEditButton.Tag = this;
            this.mFrontEndEditButton.OnClicked += new EventOnClick(EditButton_OnMousePressing);

            //Lets register the base modules
            this.RegisterModuleUI<DefaultDspPlugins.UI.Common.Modulizer.Engine.GUI.Modules.CustomWaveformModuleUI>();
            // Each registration throws if the UI lacks a ModuleUIAttribute, and throws again if
            // its module type is already mapped.
            this.RegisterModuleUI<DefaultDspPlugins.UI.Common.Modulizer.Engine.GUI.Modules.CustomAlgorithmModuleUI>();
            this.RegisterModuleUI<DefaultDspPlugins.UI.Common.Modulizer.Engine.GUI.Modules.Parameter1ModuleUI>();
        }

        /// <summary>
        /// Must have a constructor accepting 1 argument, the module
        /// </summary>
        /// <typeparam name="T">The module ui that we want to register </typeparam>
        public void RegisterModuleUI<T>() where T : BaseModuleUI
        {
            foreach (object obj in typeof(T).GetCustomAttributes(typeof(ModuleUIAttribute), true))
            {
                if (obj is ModuleUIAttribute)
                {
                    Type typeToRegister = (obj as ModuleUIAttribute).ModuleType;
                    // The first ModuleUIAttribute found wins; Dictionary.Add throws
                    // ArgumentException when the module type already has a UI.
                    this.mModulesUIMaps.Add(typeToRegister, typeof(T));
                    return;
                }
            }
            throw new Exception("Can only register ModuleUI with an valid ModuleUIAttribute");
        }

        public ModuleUIPanel AddModule(BaseModule module, bool isProtected)
        {
            BaseModuleUI moduleUi = null;
            if (this.mModulesUIMaps.ContainsKey(module.GetType()))
            {
                // The registered UI type needs a constructor taking the module, or Activator
                // throws.
                moduleUi = (BaseModuleUI)Activator.CreateInstance(this.mModulesUIMaps[module.GetType()], new Object[] { module });
            }
            else
            {
                moduleUi = new DefaultModule(module);

            }

            var moduleUiPanel = this.InternalAddModuleUIPanel(moduleUi, isProtected);

            if (!isProtected)
            {
                moduleUi.LayoutChanged += new Action(ModuleUi_LayoutChanged);
                // Slots fill row by row: with Columns 4 and mNextUIPosition 5, the UI gets Row 1,
                // Column 1.
                moduleUi.Row = this.mNextUIPosition / this.Columns;
                moduleUi.Column = this.mNextUIPosition % this.Columns;
                // The counter only grows, because removal never lowers it, so freed slots are not
                // reused.
                this.mNextUIPosition++;
                this.UpdateLayout();
            }

            return moduleUiPanel;
        }

        public void SetVisibility(BaseModule module, bool visible)
        {
            // Only unprotected modules have a wrapper, so asking for a protected or unknown module
            // throws.
            if (!this.mModules2.ContainsKey(module))
            {
                throw new Exception("Can not set visibility on an module that not may exist.");
            }
            if (visible)
            {
                // The Contains checks make repeated calls with the same value do nothing beyond
                // the layout update.
                if (!this.mVisibleModules.Contains(module))
                {
                    this.mVisibleModules.Add(module);
                    this.mModules2[module].Visible = true;

                }
            }
            else
            {
                if (this.mVisibleModules.Contains(module))
                {
                    this.mVisibleModules.Remove(module);
                    this.mModules2[module].Visible = false;
                }
            }
            // InternalAddModuleUIPanel sets this flag so that adding a module does not lay out
            // before its Row and Column are set.
            if (!this.mDoNotUpdate)
                this.UpdateLayout();
        }
        public bool GetVisibility(BaseModule module)
        {
            return this.mVisibleModules.Contains(module);
        }

        private ModuleUIPanel InternalAddModuleUIPanel(BaseModuleUI moduleUi, bool isProtected)
        {
            var moduleUIPanel = new ModuleUIPanel(this.EngineCore, moduleUi, this.mModulizerUI);
            // Add throws if the module already has a panel, which is why UpdateModule removes it
            // first.
            this.mModules.Add(moduleUi.Module, moduleUIPanel);

            if (!isProtected)
            {
                // The wrapper is sized in percent, and UpdateLayout assigns those percentages.
                ModuleUIPanelWrapped wrapped = new ModuleUIPanelWrapped(this.EngineCore, moduleUIPanel, true);
                wrapped.DimensionInProcent = true;
                this.mModulesUI.Add(moduleUi, moduleUIPanel);
                moduleUIPanel.BackgroundColor = Color.White;
                this.mContent.AddPart(wrapped);
                this.mModuleUIPanels.Add(moduleUIPanel);
                this.mModules2.Add(moduleUi.Module, wrapped);
                // The button's tag is the inner panel, so a click opens the editor for that
                // module's UI.
                wrapped.Edit.Tag = moduleUIPanel;
                wrapped.Edit.OnClicked += new EventOnClick(EditButton_OnMousePressing);

                this.mDoNotUpdate = true;
                SetVisibility(moduleUi.Module, true);
                this.mDoNotUpdate = false;
            }
            return moduleUIPanel;
        }
        internal bool IsProtected(BaseModuleUI moduleUI)
        {
            // Returns true for any UI not in mModulesUI, including one never added.
            return !this.mModulesUI.ContainsKey(moduleUI);
        }

        public void RemoveModule(BaseModule module, bool isProtected)
        {
            // Unknown modules are ignored.
            if (this.mModules.ContainsKey(module))
            {
                var moduleUi = this.mModules[module];
                this.mModules.Remove(module);
                if (!isProtected)
                {
                    this.mModulesUI.Remove(moduleUi.ModuleUI);
                    // This call must come before the wrapper is removed from mModules2, since
                    // SetVisibility throws without it; it also re-runs the layout.
                    SetVisibility(module, false);
                    if (this.mModules2.ContainsKey(module))
                    {
                        this.mContent.RemovePart(mModules2[module]);
                        this.mModules2.Remove(module);
                        this.mModuleUIPanels.Remove(moduleUi);
                    }
                }
            }
        }

        /// <summary>
        /// A tag is either a module's ModuleUIPanel from its wrapper or this FrontEndPanel from
        /// mFrontEndEditButton.
        /// </summary>
        private void EditButton_OnMousePressing(object sender, double x, double y, int id)
        {
            Button editBtn = sender as Button;
            if (editBtn.Tag is ModuleUIPanel)
            {
                this.mModulizerUI.ShowModuleUIEditor((editBtn.Tag as ModuleUIPanel).ModuleUI, this.mModulizerUI);
            }
            else
            {
                this.mModulizerUI.ShowModuleUIEditor(editBtn.Tag as Panel, this.mModulizerUI);
            }
        }
        /// <summary>
        /// Writes one child node per unprotected panel, named with the module ID, holding the UI's
        /// serialized layout as its first node and visibility as "IsPublic".
        /// </summary>
        internal void SaveModuleUIPanels(SharpDepend.Storage.CustomNode moduleUIPanels)
        {
            foreach (var moduleUIPanel in this.mModuleUIPanels)
            {
                var moduleUI = new SharpDepend.Storage.CustomNode(moduleUIPanels)
                {
                    Name = moduleUIPanel.Module.ID.ToString()
                };

                moduleUI.AddNode(moduleUIPanel.ModuleUI.SerializedLayout);
                bool visible = this.GetVisibility(moduleUIPanel.Module);
                moduleUI.AddProperty("IsPublic", visible);
            }
        }
        /// <summary>
        /// Walks the stored nodes by position up to the panel count and finds each module by the ID
        /// stored in the node name; extra stored nodes are not read.
        /// </summary>
        internal void LoadModuleUIPanels(SharpDepend.Storage.CustomNode moduleUIPanels, BaseModulizer errorHandler)
        {
            for (int i = 0; i < this.mModuleUIPanels.Count; i++)
            {
                // When fewer nodes were stored than there are panels, each missing index adds one
                // error.
                if (i >= moduleUIPanels.Nodes.Count)
                {
                    errorHandler.AddError("Stored module ui index out of index.");
                }
                else
                {
                    var moduleUI = moduleUIPanels.Nodes[i];
                    // Takes the first child as the layout, matching the order in which
                    // SaveModuleUIPanels adds it.
                    var layout = moduleUI.Nodes[0];
                    // A name that is not an integer throws FormatException, which this method does
                    // not catch.
                    int id = int.Parse(moduleUI.Name);
                    
                    var module = this.mModulizerUI.mModuleManager.Find(id);
                    if (module == null)
                    {
                        errorHandler.AddError("Stored module ui not found.");
                    }
                    else
                    {
                        var moduleUIPanel = this.GetModuleUIPanel(module);
                        moduleUIPanel.ModuleUI.SerializedLayout = layout;
                        // The rebuild shows the module again, so the stored visibility is applied
                        // after it.
                        this.UpdateModule(moduleUIPanel.ModuleUI);
                        try
                        {
                            // Missing "IsPublic" means visible; errors while reading or applying
                            // it are reported, not thrown.
                            bool visible = moduleUI.GetPropertyValue<bool>("IsPublic", true);
                            this.SetVisibility(module, visible);
                        }
                        catch (Exception ex)
                        {
                            errorHandler.AddError(ex.Message);
                        }
                    }
                }
            }
            this.UpdateLayout();
        }
        /// <summary>
        /// Rebuilds a module's panel while keeping its protection state; because the same UI object
        /// is reused, the LayoutChanged handler from AddModule stays attached, while the
        /// unprotected panel moves to the end of mModuleUIPanels.
        /// </summary>
        internal void UpdateModule(BaseModuleUI moduleUI)
        {
            var protected_ = this.IsProtected(moduleUI);
            this.RemoveModule(moduleUI.Module, protected_);
            ModuleUIPanel module = this.InternalAddModuleUIPanel(moduleUI, protected_);
            module.LoadStructure();
            module.InvalidateExpression();
        }

        private void ModuleUi_LayoutChanged()
        {
            this.UpdateLayout();
        }
        internal void UpdateLayout()
        {
            //Get all visible modules
            List<BaseModule> editModules = new List<BaseModule>();
            foreach (var module in mVisibleModules)
            {
                // Visible modules with no parameter set to render are left out of the layout but
                // stay in mVisibleModules.
                var mp = GroupModule.GetVisibleProperties(module);
                if (mp.Count > 0)
                {
                    foreach (var prop in mp)
                    {
                        if (((object)prop as ModuleParameter).ShouldRender == true)
                        {
                            editModules.Add(module);
                            break;
                        }
                    }
                }
            }

            int columns = this.mColumns;
            int rows = this.mRows;
            if (this.AutoGrid)
            {
                // With AutoGrid, the grid comes from the number of modules being placed, replacing
                // the stored Rows and Columns for this pass only.
                SharpDepend.Utils.Math.GetOptimizedGrid(editModules.Count, out rows, out columns);
            }


            // Sizes are percentages: with 4 columns, each column is 25 percent wide.
            double widthPerCol = (100.0 / (double)columns);
            double heightPerRow = (100.0 / (double)rows);
            double margin = 0.75;

            int counter = 0;
            foreach (var module in editModules)
            {
                var moduleUi = this.mModules2[module];
                double x = (widthPerCol + margin) * moduleUi.Panel.ModuleUI.Column;
                double y = (heightPerRow + margin) * moduleUi.Panel.ModuleUI.Row;
                if (this.AutoGrid)
                {
                    // Packing example: with 3 columns, the fifth module (counter 4) gets x =
                    // (33.33 + 0.75) * 1 and row 1.
                    x = (widthPerCol + margin) * (counter % columns);
                    y = (heightPerRow + margin) * (counter++ / columns);
                }
                moduleUi.X = x;
                moduleUi.Y = y;
                // A span adds one percent per spanned cell minus the margin: with 25 percent
                // columns and ColumnSpan 2, the width is 50 + 1.25 = 51.25.
                moduleUi.Width = widthPerCol * moduleUi.Panel.ModuleUI.ColumnSpan + (moduleUi.Panel.ModuleUI.ColumnSpan - margin);
                moduleUi.Height = heightPerRow * moduleUi.Panel.ModuleUI.RowSpan + (moduleUi.Panel.ModuleUI.RowSpan - margin);

            }
        }
        private void Events_OnScaleChanged()
        {
            this.UpdateLayout();
        }

        /// <summary>
        /// Alwayes returns the panel (could be null)
        /// </summary>
        /// <returns></returns>
        internal ModuleUIPanel GetModuleUIPanel(BaseModule module)
        {
            // Protected modules are in mModules too, so their panels are returned as well.
            if (this.mModules.ContainsKey(module))
            {
                return this.mModules[module];
            }
            return null;
        }

        /// <summary>
        /// Holds one module panel, filling it to 100 percent, together with its edit button.
        /// </summary>
        private class ModuleUIPanelWrapped : Panel
        {
            public ModuleUIPanel Panel;
            public Button Edit;
            public ModuleUIPanelWrapped(BasicGuiManager engineCore, ModuleUIPanel panel, bool isPart)
                : base(engineCore, isPart)
            {
                this.BackgroundColor = Color.Transparent;
                this.Panel = panel;
                panel.DimensionInProcent = true;
                panel.Width = 100;
                panel.Height = 100;
                this.AddComponent(panel);
                this.Edit = GetEditButton(this.EngineCore);
                Edit.Tag = panel;
            }
        }
        /// <summary>
        /// Button sizes are fixed units, not percentages, because GetBaseButton turns
        /// DimensionInProcent off.
        /// </summary>
        private const double BUTTON_WIDTH = 32;
        private const double BUTTON_HEIGHT = 32;

        private int mNextUIPosition;

        private Button mFrontEndEditButton;

        internal static Button GetEditButton(BasicGuiManager engineCore)
        {
            var btn = GetBaseButton(engineCore);
            btn.setTextureIcon("Images/Icons/tools.png");
            return btn;
        }
        internal static Button GetBaseButton(BasicGuiManager engineCore)
        {
            return new Button(engineCore)
            {
                DimensionInProcent = false,
                Width = FrontEndPanel.BUTTON_WIDTH,
                Height = FrontEndPanel.BUTTON_HEIGHT,
                BackgroundColor = GlobalColors.ButtonColor
            };
        }

        /// <summary>
        /// Visible unprotected modules in the order they were made visible, which sets the AutoGrid
        /// placement order.
        /// </summary>
        private List<BaseModule> mVisibleModules = new List<BaseModule>();

        private bool mDoNotUpdate = false;
    }
}
