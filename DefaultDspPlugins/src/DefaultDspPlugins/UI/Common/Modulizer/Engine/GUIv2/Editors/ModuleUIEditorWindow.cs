/*
 * Edits one module panel through four side-by-side panes: a tree of the panel and its nested
 * components, tools, a properties grid and a live preview. Only the tree is built in the
 * constructor; the tools, properties, preview and highlight layer are built in
 * OnComponentInitialize. Setting CurrentModuleUI points every pane at a panel, and picking a tree
 * item retargets tools and properties to that component and highlights it over the preview. Tool
 * changes rebuild the tree, property changes save the panel's structure, and both then raise
 * ModuleUIUpdated.
 */
using System;
using ValraVo.Graphics.GUI;
using ValraVo.Graphics.Components;
using DefaultDspPlugins.UI.Common.Modulizer.Engine.GUI;
using DefaultDspPlugins.UI.Common.Modulizer.Engine.GUIv2.FrontEndComponents;

namespace DefaultDspPlugins.UI.Common.Modulizer.Engine.GUIv2.Editors
{
    /// <summary>
    /// Editor for a single module panel: a component tree, tools, a properties grid and a live
    /// preview, laid out side by side at 20/20/20/40 percent.
    /// </summary>
    internal class ModuleUIEditorWindow : BaseUIEditorWindow
    {
        /// <summary>
        /// The panel being edited. It is also the preview's content, so edits show in the preview
        /// as they are made.
        /// </summary>
        private ModuleUIPanel mCurrentModuleUI;

        /// <summary>
        /// Raised with the edited module UI whenever the tools or the properties change it.
        /// </summary>
        public event Action<BaseModuleUI> ModuleUIUpdated;

        #region Tools
        /// <summary>
        /// Tree of the edited panel's components. Each item carries its component as ItemObject.
        /// </summary>
        private Listbox2 ComponentExplorer;

        private ModuleUIToolsPanel Tools;
        private PropertiesEditor Properties;

        private ZoomablePanel ModuleUIViewer;
        /// <summary>
        /// Transparent layer with the same bounds as the preview. It holds only the Selector
        /// highlight.
        /// </summary>
        private Panel ModuleUIViewer_SelectorLayer;

        /// <summary>
        /// Highlight box. It stays hidden until a tree item is picked.
        /// </summary>
        private Panel Selector;

        #endregion

        public ModuleUIEditorWindow(BasicGuiManager engineCore)
            : base(engineCore)
        {
            this.BackgroundColor = SharpDepend.Datatypes.Color.Transparent;

            // Only the tree pane is built here, taking the first 20 percent of the width.
            this.ComponentExplorer = new Listbox2(engineCore);
            // The list and each item built by CreateItem share this handler, so a pick at any
            // depth reaches it.
            this.ComponentExplorer.OnSelectedListboxItem += new EventOnSelectedListbox2Item(ComponentExplorer_OnSelectedListboxItem);
            this.ComponentExplorer.SetItemHeight(ITEM_HEIGHT);
            this.ComponentExplorer.BackgroundColor = new SharpDepend.Datatypes.Color(253, 60, 60, 60);
            this.ComponentExplorer.DimensionInProcent = true;
            this.ComponentExplorer.Width = 20;
            this.ComponentExplorer.Height = 100;
            this.AddPart(this.ComponentExplorer);
        }

        /// <summary>
        /// Tools can add or remove components, so the tree is rebuilt before listeners are told.
        /// </summary>
        void Tools_PanelUpdated()
        {
            this.UpdateComponentExplorer(mCurrentModuleUI);
            this.ModuleUIUpdated?.Invoke(this.mCurrentModuleUI.ModuleUI);
        }
        void Properties_PropertyChanged()
        {
            // Property edits are written back into the saved structure first, so listeners see the
            // new layout.
            this.mCurrentModuleUI.SaveStructure();
            this.ModuleUIUpdated?.Invoke(this.mCurrentModuleUI.ModuleUI);
        }
        private void ComponentExplorer_OnSelectedListboxItem(object sender, Listbox2Item selectedItem)
        {
            // Every item made by CreateItem holds a BaseObject, so this cast holds for items built
            // in this class.
            BaseObject selectedObject = (BaseObject)selectedItem.ItemObject;
            // From here on, tools and properties work on the picked component rather than on the
            // whole panel.
            this.UpdateProperties(selectedObject);

            //Update module preview
            this.SelectPanel(selectedObject);

        }
        private void SelectPanel(BaseObject component)
        {
            // The highlight copies the selected component's bounds and units. It lives on a
            // separate transparent layer above the preview.
            this.Selector.DimensionInProcent = component.DimensionInProcent;
            this.Selector.X = component.X;
            this.Selector.Y = component.Y;
            this.Selector.Width = component.Width;
            this.Selector.Height = component.Height;
            this.Selector.Visible = true;
        }
        public ModuleUIPanel CurrentModuleUI
        {
            get
            {
                return this.mCurrentModuleUI;
            }
            set
            {
                // Tools, Properties and ModuleUIViewer are created in OnComponentInitialize.
                // Setting this property before that step runs throws.
                this.mCurrentModuleUI = value;
                // The preview shows the live panel object itself.
                this.ModuleUIViewer.Content = value;
                this.UpdateComponentExplorer(value);
                this.UpdateProperties(value);
            }
        }

        /// <summary>
        /// Tools and Properties always get the same target, so both act on one component.
        /// </summary>
        private void UpdateProperties(BaseObject moduleUI)
        {
            this.Properties.EditablePanel = moduleUI;
            this.Tools.EditablePanel = moduleUI;
        }

        private void UpdateComponentExplorer(ModuleUIPanel moduleUI)
        {
            // Clearing first keeps a rebuild from listing components twice.
            this.ComponentExplorer.Clear();
            this.FillComponentTree(moduleUI);

            // Expanded after filling, so the whole tree opens at once.
            this.ComponentExplorer.Expand();
        }
        private void FillComponentTree(BaseObject component)
        {
            // The root panel is the top item, and its components are added recursively below it,
            // depth first.
            var explorerNode = this.CreateItem(this.ComponentExplorer, component);
            // The list itself is passed as the parent item of the root.
            this.FillComponentTree(explorerNode, component.GetComponents());
        }
        /// <summary>
        /// Recurses through GetComponents, so a component nested three levels deep ends up three
        /// levels below the root item.
        /// </summary>
        private void FillComponentTree(Listbox2Item inTtem, System.Collections.Generic.IEnumerable<BaseObject> components)
        {
            foreach (var component in components)
            {
                var item = CreateItem(inTtem, component);
                this.FillComponentTree(item, component.GetComponents());
            }
        }
        private Listbox2Item CreateItem(Listbox2Item inTtem, BaseObject component)
        {
            var item = new Listbox2Item(this.EngineCore, component.ToString(), component);
            item.OnSelectedListboxItem += new EventOnSelectedListbox2Item(ComponentExplorer_OnSelectedListboxItem);
            item.SetItemHeight(ITEM_HEIGHT);
            // The new item is attached to its parent before recursion adds children to it.
            inTtem.AddItem(item);
            return item;
        }

        /// <summary>
        /// Panes are placed by X: tools at 20, properties at 40, preview at 60, so with widths 20,
        /// 20 and 40 they fill the width after the 20 percent tree.
        /// </summary>
        protected override void OnComponentInitialize()
        {
            this.Tools = new ModuleUIToolsPanel(this.EngineCore);
            this.Tools.PanelUpdated += new Action(Tools_PanelUpdated);
            this.Tools.BackgroundColor = new SharpDepend.Datatypes.Color(253, 70, 70, 70);
            this.Tools.DimensionInProcent = true;
            this.Tools.X = 20;
            this.Tools.Width = 20;
            this.Tools.Height = 100;
            this.AddPart(this.Tools);

            this.Properties = new PropertiesEditor(this.EngineCore);
            this.Properties.PropertyChanged += new Action(Properties_PropertyChanged);
            this.Properties.BackgroundColor = new SharpDepend.Datatypes.Color(253, 60, 60, 60);
            this.Properties.DimensionInProcent = true;
            this.Properties.X = 40;
            this.Properties.Width = 20;
            this.Properties.Height = 100;
            this.AddPart(this.Properties);

            // A ZoomablePanel, so a large module panel can be zoomed in the 40 percent preview.
            this.ModuleUIViewer = new ZoomablePanel(this.EngineCore);
            this.ModuleUIViewer.BackgroundColor = SharpDepend.Datatypes.Color.DarkGray;
            this.ModuleUIViewer.DimensionInProcent = true;
            this.ModuleUIViewer.X = 60;
            this.ModuleUIViewer.Width = 40;
            this.ModuleUIViewer.Height = 100;
            this.AddPart(this.ModuleUIViewer);

            // Added after the preview, and with the same X and width, so the highlight sits over
            // the previewed panel.
            this.ModuleUIViewer_SelectorLayer = new ZoomablePanel(this.EngineCore);
            this.ModuleUIViewer_SelectorLayer.BackgroundColor = SharpDepend.Datatypes.Color.Transparent;
            this.ModuleUIViewer_SelectorLayer.DimensionInProcent = true;
            this.ModuleUIViewer_SelectorLayer.X = 60;
            this.ModuleUIViewer_SelectorLayer.Width = 40;
            this.ModuleUIViewer_SelectorLayer.Height = 100;

            this.Selector = new Panel(this.EngineCore);
            this.Selector.BackgroundColor = new SharpDepend.Datatypes.Color(100, 150, 100, 100);
            this.Selector.Visible = false;
            // The Selector goes on the layer, not in the preview, so the edited panel never gets
            // it as a component.
            this.ModuleUIViewer_SelectorLayer.AddPart(this.Selector);
            this.AddPart(this.ModuleUIViewer_SelectorLayer);
        }

        /// <summary>
        /// Row height for the list and for every item CreateItem makes.
        /// </summary>
        private const int ITEM_HEIGHT = 24;
    }
}
