/*
 * Builds one list row that edits either a module parameter or a module input/output. Both
 * constructors store their target and the owning module, then pass a left-hand widget to Init: a
 * dial for a parameter, a colored floating circle for an I/O. Init wraps that widget in a row
 * panel with a name label, a Public/Private toggle and a rename button. Parameter rows also get
 * Min and Max buttons. Edits go through DialogManager input dialogs. Their callbacks write the
 * result back to the parameter or I/O and then ask the ModulizerUIv2 to refresh the owning
 * module's UI upward.
 */
using SharpDepend;
using SharpDepend.Datatypes;
using static SharpDepend.Manager;
using ValraVo.DspPlugins.Synthesizers.Nodesizer;
using ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine;
using ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.GUI;
using ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.Modules.Container;
using ValraVo.Graphics;
using ValraVo.Graphics.Components;
using ValraVo.Graphics.GUI;
using ValraVo.Resources;
using ValraVo.Touch.Events;
using Panel = ValraVo.Graphics.Components.Panel;

namespace DefaultDspPlugins.UI.Common.Modulizer.Engine.GUIv2.Editors
{
    using DefaultDspPlugins.UI.Common.Modulizer.Engine.GUIv2.Controls;

    class ParameterEditItem : ListboxItem
    {
        private ModulizerUIv2 mModulizerUI;
        private ModuleParameter mParameter;
        private BaseModule mModule;
        private ModuleIO mIO;

        /// <summary>
        /// mIO must be set before Init runs, because Init finds mParameter null here and falls back
        /// to mIO.ShortName for the label.
        /// </summary>
        public ParameterEditItem(BasicGuiManager engineCore, ModulizerUIv2 modulizerUI, ModuleIO io)
            : base(engineCore)
        {
            mIO = io;
            this.mModule = io.Module;
            var frontEndPanel = new FloatingPanel(engineCore);
            frontEndPanel.DimensionInProcent = true;
            frontEndPanel.Y = 30;
            frontEndPanel.Height = 40;
            frontEndPanel.Width = 25;
            frontEndPanel.FloaterTexture = Factory.TextureCircle;
            // The circle takes the same color that BaseModulizerUI gives this I/O, so the row
            // matches the I/O's appearance elsewhere.
            frontEndPanel.setFloaterColor(BaseModulizerUI.GetColor(io));
            this.ItemObject = io;
            this.Init(engineCore, modulizerUI, frontEndPanel);
        }
        Button mInternally;

        /// <summary>
        /// Init has to run before the Min and Max blocks below, because it creates this.panel, the
        /// panel they are added to.
        /// </summary>
        public ParameterEditItem(BasicGuiManager engineCore, ModulizerUIv2 modulizerUI, ModuleParameter parameter)
            : base(engineCore)
        {
            this.mParameter = parameter;
            this.mModule = parameter.Module;
            this.mDial = new Dial(engineCore);
            this.mDial.BackgroundColor = Color.Transparent;
            this.mDial.SetParameter(parameter, modulizerUI, null);
            this.mDial.DimensionInProcent = true;
            this.mDial.Height = 100;
            this.mDial.Width = 25;
            this.ItemObject = parameter;
            this.Init(engineCore, modulizerUI, mDial);

            {
                Button editMinButton = FrontEndPanel.GetBaseButton(engineCore);
                editMinButton.DimensionInProcent = true;
                editMinButton.Width = 20;
                editMinButton.Height = 47;
                // Min covers X 60 to 80 and Max covers X 80 to 100, both in the top half of the
                // row (Y 2, height 47). The Private/Public toggle and the Name button fill the
                // lower half, to the right of the 25% wide dial.
                editMinButton.X = 60;
                editMinButton.Y = 2;
                editMinButton.Label.Text = "Min";
                editMinButton.OnClicked += EditMinButton_OnClicked;
                this.panel.AddComponent(editMinButton);
            }
            {
                Button editMaxButton = FrontEndPanel.GetBaseButton(engineCore);
                editMaxButton.DimensionInProcent = true;
                editMaxButton.Width = 20;
                editMaxButton.Height = 47;
                editMaxButton.X = 80;
                editMaxButton.Y = 2;
                editMaxButton.Label.Text = "Max";
                editMaxButton.OnClicked += EditMaxButton_OnClicked;
                this.panel.AddComponent(editMaxButton);
            }
        }

        void EditMinButton_OnClicked(object sender, double x, double y, int id)
        {
            // The current minimum pre-fills the dialog, and the parameter is passed through as the
            // dialog's state object.
            DialogManager.Input("Change min parameter value", string.Format("Change the minimum value for parameter '{0}'", mParameter.Label), mParameter.MinValue.ToString(), ChangeMinResult, mParameter);
        }

        void EditMaxButton_OnClicked(object sender, double x, double y, int id)
        {
            DialogManager.Input("Change max parameter value", string.Format("Change the maximum value for parameter '{0}'", mParameter.Label), mParameter.MaxValue.ToString(), ChangeMaxResult, mParameter);
        }

        /// <summary>
        /// When the dialog reports failure, nothing changes. Otherwise ChangeValue parses the text,
        /// and only a valid number is stored, redrawn on the dial and pushed up the module UI.
        /// </summary>
        void ChangeMinResult(bool success, string input, object parameter)
        {
            if (success)
            {
                ChangeValue(input, value =>
                {
                    mParameter.MinValue = value;
                    mDial.UpdateParameter();
                    this.mModulizerUI.UpdateModuleUIUp(mModule);
                });                
            }
        }

        void ChangeMaxResult(bool success, string input, object parameter)
        {
            if (success)
            {
                ChangeValue(input, value =>
                {
                    mParameter.MaxValue = value;
                    mDial.UpdateParameter();
                    this.mModulizerUI.UpdateModuleUIUp(mModule);
                });
            }
        }

        /// <summary>
        /// Uses double.TryParse, so text that is not a number, such as "abc", shows an error dialog
        /// and the action is never called. The value then keeps its old setting.
        /// </summary>
        void ChangeValue(string input, System.Action<double> action)
        {
            double value;
            if (double.TryParse(input, out value))
            {
                action(value);
            }
            else
            {
                DialogManager.Show(string.Format("Coul'd not use this value '{0}'. It has to be a number.", input), "Parse error", DialogIcon.Error);
            }
        }

        Panel panel;
        Dial mDial;
        /// <summary>
        /// The field is static, so every row shares it, and each Init call flips it before choosing
        /// a background. Starting from false, the first row is transparent, the second is dark, the
        /// third is transparent, and so on, in creation order.
        /// </summary>
        internal static bool ToggleNextColor = false;
        private void Init(BasicGuiManager engineCore, ModulizerUIv2 modulizerUI, Panel itemPanel)
        {
            this.mModulizerUI = modulizerUI;
            panel = new Panel(engineCore);
            if ((ToggleNextColor = !ToggleNextColor) == true)
            {
                panel.BackgroundColor = Color.Transparent;
            }
            else { panel.BackgroundColor = new Color(80, 34, 34, 34); }
           
            var parameterName = new Label(engineCore);
            parameterName.DimensionInProcent = true;
            parameterName.Width = 75;
            parameterName.Height = 30;
            parameterName.X = 25;
            parameterName.Y = 15;
            parameterName.AutoSize = true;
            parameterName.TextColor = Color.Black;
            // A parameter row shows the parameter label, and an I/O row shows the I/O short name.
            parameterName.Text = this.mParameter != null ? this.mParameter.Label : mIO.ShortName;
            this.mInternally = FrontEndPanel.GetBaseButton(engineCore);
            this.mInternally.DimensionInProcent = true;
            this.mInternally.Width = 45;
            this.mInternally.Height = 48;
            this.mInternally.X = 25;
            this.mInternally.Y = 50;
            this.mInternally.OnClicked += Internally_OnClicked;
            // Sets the toggle text from the target's current visibility before the first click.
            UpdateLabels();

            Button editNameButton = FrontEndPanel.GetBaseButton(engineCore);
            editNameButton.DimensionInProcent = true;
            editNameButton.Width = 29;
            editNameButton.Height = 48;
            editNameButton.X = 70;
            editNameButton.Y = 50;
            editNameButton.Label.Text = "Name";
            editNameButton.OnClicked += EditNameButton_OnClicked;
            // The row has a fixed height of 80, while its children are placed and sized in percent
            // of it.
            panel.DimensionInProcent = false;
            panel.Height = 80;
            panel.AddComponent(itemPanel);
            panel.AddComponent(this.mInternally);
            panel.AddComponent(parameterName);
            panel.AddComponent(editNameButton);
            this.ItemPanel = panel;
        }

        void EditNameButton_OnClicked(object sender, double x, double y, int id)
        {
            if (mParameter != null) DialogManager.Input("Rename parameter", string.Format("Rename the parameter '{0}'", mParameter.Label), mParameter.Label, RenameResult, mParameter);
            else if (mIO != null) DialogManager.Input("Rename parameter", string.Format("Rename the parameter '{0}'", mIO.ShortName), mIO.ShortName, RenameResult, mIO);
        }

        /// <summary>
        /// Chooses what to rename by comparing the returned state object by reference with the
        /// stored parameter or I/O. This lets one callback serve both kinds of row.
        /// </summary>
        void RenameResult(bool success, string input, object parameter)
        {
            if (success)
            {
                if (parameter == this.mParameter) this.mParameter.Label = input;
                else if (parameter == this.mIO) this.mIO.ShortName = input;
                this.mModulizerUI.UpdateModuleUIUp(mModule);
            }
        }

        /// <summary>
        /// A parameter flips its InternallyVisible and has the UI update parameter states. An I/O
        /// flips only when it has no connection outside its group; otherwise an error dialog is
        /// shown and the method returns before any label or UI refresh.
        /// </summary>
        void Internally_OnClicked(object sender, double x, double y, int id)
        {
            Button btn = sender as Button;
            if (mParameter != null)
            {
                mParameter.InternallyVisible = !mParameter.InternallyVisible;
                mModulizerUI.UpdateParameterStates();
                this.UpdateInternallyColor(btn, mParameter.InternallyVisible);
            }
            else
            {
                if (IsConnectedToGlobalModule(mIO))
                {
                    DialogManager.Show("Input or Output can not change to public when it is connected to an module outside this group.", "Connection visible problem", DialogIcon.Error);
                    return;
                }
                mIO.InternallyVisible = !mIO.InternallyVisible;
                this.UpdateInternallyColor(btn, mIO.InternallyVisible);
            }
            this.UpdateLabels();
            this.mModulizerUI.UpdateModuleUIUp(mModule);
        }

        /// <summary>
        /// Returns true when this connected I/O links to a module outside the SubModules of its
        /// module's parent GroupModule. An input checks its single FromOutput. An output checks
        /// each connected input and returns on the first one outside. An unconnected I/O, or one
        /// whose connections are all inside, returns false.
        /// </summary>
        bool IsConnectedToGlobalModule(ModuleIO mIO)
        {
            if (mIO.IsConnected)
            {
                if (mIO is ModuleInput)
                {
                    var input = mIO as ModuleInput;
                    var otherIO = input.FromOutput;
                    bool otherIsInside = (input.Module.ParentModule as GroupModule).SubModules.Contains(otherIO.Module);
                    return !otherIsInside;
                }
                else if (mIO is ModuleOutput)
                {
                    var output = mIO as ModuleOutput;
                    foreach (var otherInput in output.ConnectedInputs)
                    {
                        bool otherIsInside = (output.Module.ParentModule as GroupModule).SubModules.Contains(otherInput.Module);
                        if (!otherIsInside) return !otherIsInside;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// The red marked color means internally visible, and the normal button color means not.
        /// </summary>
        private void UpdateInternallyColor(Button button, bool internallyVisible)
        {
            if (internallyVisible)
            {
                button.BackgroundColor = GlobalColors.RedMarkedButton;
            }
            else button.BackgroundColor = GlobalColors.ButtonColor;
        }

        private void UpdateLabels()
        {
            // Shows "Private" when the row's target is InternallyVisible, and "Public" otherwise.
            if (this.mParameter != null ? this.mParameter.InternallyVisible : mIO.InternallyVisible) this.mInternally.Label.Text = "Private";
            else this.mInternally.Label.Text = "Public";
        }
    }
}
