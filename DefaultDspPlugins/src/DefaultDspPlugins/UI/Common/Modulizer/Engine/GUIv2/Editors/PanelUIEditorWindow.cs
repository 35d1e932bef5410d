/*
 * Shows a panel UI for editing. The left 20% of the window is a property list and the right 80% is
 * a zoomable viewer holding the panel. Setting CurrentPanelUI places the panel in the viewer and
 * rebuilds the property list from it. PropertiesEditor builds one row per property definition of
 * the object, skipping a fixed set of names. Each row is a text editor that parses its text
 * straight back into its property and raises PropertyChanged after a successful parse.
 */
using System.Collections.Generic;
using SharpDepend.Datatypes;
using ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.GUI;
using ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.GUI.Controls;
using ValraVo.Graphics;
using ValraVo.Graphics.Components;
using ValraVo.Graphics.EntityProperties;
using ValraVo.Graphics.GUI;
using ValraVo.Touch.Events;

namespace DefaultDspPlugins.UI.Common.Modulizer.Engine.GUIv2.Editors
{
    using DefaultDspPlugins.UI.Common.Modulizer.Engine.GUIv2.FrontEndComponents;

    internal class PanelUIEditorWindow : BaseUIEditorWindow
    {
        Panel mCurrentPanelUI;
        private PropertiesEditor Properties;
        private ZoomablePanel ModuleUIViewer;

        public PanelUIEditorWindow(BasicGuiManager engineCore)
            : base(engineCore)
        {
        }

        public Panel CurrentPanelUI
        {
            get { return mCurrentPanelUI; }
            // Uses ModuleUIViewer and Properties, which only exist after OnComponentInitialize, so
            // this setter must not run before that. Every assignment replaces the viewer content
            // and rebuilds the whole property list.
            set
            {
                mCurrentPanelUI = value;
                ModuleUIViewer.Content = value;
                UpdateProperties(value);
            }
        }

        #region UIEditorWindow Members

        protected override void OnComponentInitialize()
        {
            Properties = new PropertiesEditor(EngineCore);
            Properties.PropertyChanged += Properties_PropertyChanged;
            // Sizes are percentages of the window: the list covers X 0 to 20 and the viewer covers
            // X 20 to 100, so together they fill the full width and height without overlap.
            this.Properties.BackgroundColor = new Color(253, 60, 60, 60);
            this.Properties.DimensionInProcent = true;
            this.Properties.X = 0;
            this.Properties.Width = 20;
            this.Properties.Height = 100;
            base.AddPart(Properties);

            ModuleUIViewer = new ZoomablePanel(EngineCore);
            ModuleUIViewer.BackgroundColor = Color.DarkGray;
            ModuleUIViewer.DimensionInProcent = true;
            ModuleUIViewer.X = 20;
            ModuleUIViewer.Width = 80;
            ModuleUIViewer.Height = 100;
            base.AddPart(ModuleUIViewer);
        }

        private void UpdateProperties(BaseObject moduleUI)
        {
            Properties.EditablePanel = moduleUI;
        }
        #endregion

        private void Properties_PropertyChanged()
        {

        }
    }

    class PropertiesEditor : Listbox
    {
        public event System.Action PropertyChanged;
        /// <summary>
        /// Raised only by the row editors, after their property accepted the new text.
        /// </summary>
        internal void InvokePropertyChanged() { if (PropertyChanged != null) PropertyChanged(); }

        class PropertyValueEditor : ValueEditor
        {
            EntityProperty mProperty;
            PropertiesEditor mEditor;

            public PropertyValueEditor(BasicGuiManager engineCore, EntityProperty property, PropertiesEditor editor)
                : base(engineCore, property.Name)
            {
                this.mProperty = property;
                mEditor = editor;
                this.Text = property.ToString();
            }

            /// <summary>
            /// Each text change is parsed straight into the property. If Parse throws, the row
            /// turns red and stays red until a later text parses, and no event is raised. A
            /// successful parse clears the color and notifies the owning editor.
            /// </summary>
            protected override void TextChanged(string newText)
            {                
                try
                {
                    mProperty.Parse(newText);
                    this.BackgroundColor = Color.Transparent;
                    mEditor.InvokePropertyChanged();
                }
                catch (System.Exception) { this.BackgroundColor = Color.Red; }
            }
        }

        BaseObject mEditablePanel;
        public PropertiesEditor(BasicGuiManager engineCore)
            : base(engineCore)
        {
            // Property names in this set are skipped when rows are built, so these properties
            // never get an editor.
            mIgnoreProperties.Add("Rotation");
            mIgnoreProperties.Add("TagName");
            mIgnoreProperties.Add("Visible");
            mIgnoreProperties.Add("MaxSize");
            mIgnoreProperties.Add("MinSize");
            mIgnoreProperties.Add("Overlay texture");
            mIgnoreProperties.Add("Overlay texture color");
            mIgnoreProperties.Add("Texture");
        }

        HashSet<string> mIgnoreProperties = new HashSet<string>();
        public BaseObject EditablePanel
        {
            get { return mEditablePanel; }
            // Clearing first means reassigning shows only the new object's properties. Each row
            // holds the property itself as its item object, next to the editor control.
            set
            {
                mEditablePanel = value;
                this.Clear();
                var properties = DefinedProperties.GetAllPropertyDefinisions(value);
                foreach (var item in properties)
                {                    
                    var prop = value.GetProperty(item);
                    if (mIgnoreProperties.Contains(item)) continue;
                    var property = new PropertyValueEditor(EngineCore, prop, this);
                    property.Width = 1000;
                    property.Height = 50;
                    this.AddItem(new ListboxItem(base.EngineCore, property, prop));
                }
            }
        }
    }
}
