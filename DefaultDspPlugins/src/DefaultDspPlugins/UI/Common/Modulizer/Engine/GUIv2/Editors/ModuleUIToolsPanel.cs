/*
 * Provides an editing toolbar for a module's UI layout, with two stacked buttons and a listbox of
 * component types. Picking a listbox item chooses which type Add creates. Add builds it through
 * Activator, places it in the current editable panel, saves, and raises PanelUpdated. Remove
 * detaches the component being edited and falls back to the module's own panel. Every save goes
 * through the remembered ModuleUIPanel, so one must be assigned to EditablePanel before any save
 * runs.
 */
using System;

namespace DefaultDspPlugins.UI.Common.Modulizer.Engine.GUIv2.Editors
{
	using ValraVo.Graphics.Components;
	using ValraVo.Graphics.GUI;
	using ValraVo.Touch.Events;
	using SharpDepend.Datatypes;
	using UI.Common.Modulizer.Engine.GUIv2.FrontEndComponents;
	using DefaultDspPlugins.UI.Common.Modulizer.Engine.GUIv2.Controls;
	internal partial class ModuleUIToolsPanel : Panel
	{
        private BaseObject mEditablePanel;
        /// <summary>
        /// Holds the last ModuleUIPanel assigned to EditablePanel, and is both the save target and
        /// the fallback after Remove.
        /// </summary>
        private ModuleUIPanel mOriginalModuleUIpanel;
		public BaseObject EditablePanel 
		{
			get
			{
				return mEditablePanel;
			}
			internal set
			{
				// Only a ModuleUIPanel replaces the remembered original, so other components can
				// be edited while saves still go to the original.
				if (value is ModuleUIPanel)
				{
					mOriginalModuleUIpanel = value as ModuleUIPanel;
				}
				mEditablePanel = value;
			    SaveStructure();
			}
		}
		public event Action PanelUpdated;
		/// <summary>
		/// Counts the buttons added so far to stack them: Add sits at Y 0 and Remove at Y 11, in
		/// percent.
		/// </summary>
		int mPos;
		Button mAddControl;
		Button mRemoveControl;
		Listbox mComponentListbox;
		/// <summary>
		/// Defaults to Panel, so Add works before any listbox selection.
		/// </summary>
		Type mCurrentComponentToAdd = typeof(Panel);


		public ModuleUIToolsPanel(BasicGuiManager engineCore)
			: base(engineCore)
		{
			mAddControl = new Button(engineCore);
			mAddControl.Label.Text = "Add";
            mAddControl.OnClick += mAddControl_OnClick;
            AddButton(mAddControl);


            mRemoveControl = new Button(engineCore);
            mRemoveControl.OnClick += new EventOnClick(mDRemoveControl_OnClick);
            mRemoveControl.Label.Text = "Remove";
            AddButton(mRemoveControl);

			mComponentListbox = new Listbox(engineCore);
			mComponentListbox.BackgroundColor = Color.Black;
			mComponentListbox.OnSelectedListboxItem += new EventOnSelectedListboxItem(mComponentListbox_OnSelectedListboxItem);
			mComponentListbox.DimensionInProcent = true;
			// In percent units, the list fills the full width and the lower half.
			mComponentListbox.Width = 100;
			mComponentListbox.Height = 50;
			mComponentListbox.Y = 50;


			AddDisplayComponent(typeof(Panel));
			AddDisplayComponent(typeof(DialButton));
			AddDisplayComponent(typeof(ParameterDialButton));
			AddDisplayComponent(typeof(HorizontalSlider));
			AddDisplayComponent(typeof(PianoOctave));
			AddDisplayComponent(typeof(Dial));

			AddPart(mComponentListbox);
		}

		private void AddDisplayComponent(Type type)
		{
            mComponentListbox.AddItem(new ListboxItem(EngineCore, type.Name, type));
		}

		void mComponentListbox_OnSelectedListboxItem(object sender, ListboxItem selectedItem)
		{
			// ItemObject holds the Type passed in AddDisplayComponent.
			mCurrentComponentToAdd = selectedItem.ItemObject as Type;
		}

		void mAddControl_OnClick(object sender, double x, double y, int id)
		{

            if (mOriginalModuleUIpanel == null)
            {
                throw new Exception("Can not add a Panel when no ModuleUIPanel has been otiginaled loaded");
            }

            // The chosen type needs a constructor taking the engine core and must derive from
            // Panel for the cast.
            var control = (Panel)Activator.CreateInstance(mCurrentComponentToAdd, EngineCore);
			// The Tag links the new control back to the module panel.
			control.Tag = mOriginalModuleUIpanel;
			control.DimensionInProcent = true;
			control.X = 40;
			control.Y = 40;
			control.Width = 20;
			control.Height = 20;
			EditablePanel.AddComponent(control);
			StructureUpdated();
		}


		/// <summary>
		/// Removes the component being edited; the module's own panel stays.
		/// </summary>
		void mDRemoveControl_OnClick(object sender, double x, double y, int id)
		{
			// Removing the module's own panel is refused, so a root always remains to edit.
			if (mEditablePanel == null || mEditablePanel == mOriginalModuleUIpanel)
				return;

			mEditablePanel.Parent.RemoveComponent(mEditablePanel);
			// This assigns the field directly and skips the setter, so the save happens once in
			// StructureUpdated.
			mEditablePanel = mOriginalModuleUIpanel;
			StructureUpdated();
		}

		void StructureUpdated()
		{
			SaveStructure();
			if (PanelUpdated != null)
			{
				PanelUpdated();
			}
		}
	    private void SaveStructure()
		{
			mOriginalModuleUIpanel.SaveStructure();
		}

		private void AddButton(Button control)
		{
			control.DimensionInProcent = true;
			control.Width = 80;
			control.Height = 10;
			control.X = 10;
			// Rows are 10 percent tall and spaced 11 percent apart, leaving a 1 percent gap.
			control.Y = 11 * mPos++;
			AddPart(control);
		}

	}
}
