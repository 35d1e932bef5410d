/*
 * List row that edits one plugin parameter with a slider, plus its label, display text and an
 * optional animation Edit button. Slider moves write RawValue between MouseDown and MouseUp on the
 * plugin's undo adapter, with the owner flagged as changed by the user. Changes made elsewhere
 * come back on the main thread and set the slider while mFromNonUser is raised, so that write is
 * not flagged as the user's. Dispose unhooks both events.
 */
using System;

using Xamarin.Forms.Xaml;
using Xamarin.Forms;
using RaltaTo.Classes.Primitives;
using RaltaTo.Classes;
using SoundEngine3.DspPlugins.Meta;
using ValraVo;


namespace RaltaTo.Controls.Sub.ListItems
{
    class ParameterListboxItem : Grid, RaltaTo.Core.DspHost.IParameterControl, IDisposable
    {
        private IValraVoApplication mApplication;

        public ParameterProperties Parameter { get; private set; }
        private bool mFromNonUser;
        private double mRealValue;

        internal ZLabel ParameterLabel;
        internal ZLabel ParameterDisplay;
        internal Slider ParameterSlider;
        internal ZButton ParameterEditAnimation;

        /// <summary>
        /// While true, slider movements are not written back to the parameter.
        /// </summary>
        private bool mIsInserting;

        public ParameterListboxItem(IValraVoApplication application, ParameterProperties parameter, RaltaTo.Core.DspHost.ParameterListboxItemDescription parameters)
        {
            mApplication = application;

            this.Parameter = parameter;
            InitializeComponent(parameters.Editable);

            // Windows Phone rows are XHeight 80, other platforms 70.
            if (Xamarin.Forms.Device.OS == TargetPlatform.WinPhone)
                this.SetXHeight(80);
            else
                this.SetXHeight(70);

            ParameterLabel.Text = this.Parameter.Label;
            ParameterDisplay.Text = this.Parameter.Display;

            ParameterSlider.ValueChanged += ParameterSlider_ValueChanged;
            parameter.OnValueChanged += parameter_OnValueChanged;

            this.HorizontalOptions = LayoutOptions.FillAndExpand;
        }


        /// <summary>
        /// Columns split 20/40/20/20 stars for label, slider, display and Edit. Equal min and max
        /// raise MaxValue by 1 on the shared parameter, since the Slider needs min below max. The
        /// Edit button exists only when editable, because OnEditParameterChanged writes its text.
        /// </summary>
        private void InitializeComponent(bool editable)
        {
            this.BackgroundColor = Xamarin.Forms.Color.Transparent;

            ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(20, GridUnitType.Star) });
            ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(40, GridUnitType.Star) });
            ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(20, GridUnitType.Star) });
            ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(20, GridUnitType.Star) });

            ParameterLabel = new ZLabel();
            ParameterLabel.BackgroundColor = Color.Transparent;
            Children.Add(ParameterLabel);

            if (Parameter.MinValue == Parameter.MaxValue)
                Parameter.MaxValue += 1.0f;

            ParameterSlider = new Slider(Parameter.MinValue, Parameter.MaxValue, Parameter.RawValue);
            ParameterSlider.BackgroundColor = Color.Transparent;

            Grid.SetColumn(ParameterSlider, 1);
            Children.Add(ParameterSlider);

            ParameterDisplay = new ZLabel();
            ParameterDisplay.BackgroundColor = Color.Transparent;
            Grid.SetColumn(ParameterDisplay, 2);
            Children.Add(ParameterDisplay);

            if (editable)
            {
                ParameterEditAnimation = new ZButton();
                OnEditParameterChanged();
                ParameterEditAnimation.Clicked += ParameterEditAnimation_Clicked;
                Grid.SetColumn(ParameterEditAnimation, 3);
                Children.Add(ParameterEditAnimation);
            }
        }

        void ParameterEditAnimation_Clicked(object sender, EventArgs e)
        {
            // OnEditParameterChanged is passed as the callback so the button text and row colour
            // refresh after editing.
            mApplication.Core.ZSController.ShowEditParameterAnimation(Parameter, OnEditParameterChanged);
        }

        void OnEditParameterChanged()
        {
            // Animated parameters show "*Edit" on an orange row; otherwise "Edit" on the grid
            // colour.
            if (mApplication.Core.ZSController.ParameterIsAnimated(Parameter))
            {
                ParameterEditAnimation.Text = "*Edit";
                BackgroundColor = GlobalColors.OrangeTextColor;
            }
            else
            {
                ParameterEditAnimation.Text = "Edit";
                BackgroundColor = GlobalColors.ZGlobalGridColor;
            }
        }

        void parameter_OnValueChanged(ParameterProperties parameter)
        {
            // Marshalled so the slider is only touched on the UI thread, whichever thread raised
            // the change.
            Device.BeginInvokeOnMainThread(() =>
            {
                SetSliderValue(parameter);
            });
        }

        private void SetSliderValue(ParameterProperties parameter)
        {
            mFromNonUser = true;
            // A null Display is shown as the literal text "null".
            this.ParameterDisplay.Text = parameter.Display == null ? "null" : parameter.Display;
            this.ParameterSlider.Value = parameter.RawValue;
            mFromNonUser = false;
        }

        void ParameterSlider_ValueChanged(object sender, ValueChangedEventArgs value)
        {
            if (!mIsInserting)
            {
                var parameter = Parameter;
                if (parameter != null)
                {
                    var plugin = parameter.Owner as SoundEngine3.DspPlugins.BaseDspPluginInstance;
                    ValraVo.DspHost.UndoRedoDspPluginInstance ui_adapter = null;
                    if (plugin != null)
                        ui_adapter = plugin.UIAdapter as ValraVo.DspHost.UndoRedoDspPluginInstance;

                    // An equal value means the slider is echoing the parameter. For example,
                    // SetSliderValue setting 0.5 finds RawValue already 0.5, so nothing is written
                    // and no undo step is opened.
                    if (parameter.RawValue == (float)value.NewValue)
                        return;


                    if (ui_adapter != null)
                        ui_adapter.MouseDown();

                    // ChangedByUser stays true only during the write and is reset right after.
                    if (parameter.Owner != null)
                        parameter.Owner.ChangedByUser = !mFromNonUser;

                    parameter.RawValue = (float)value.NewValue;

                    if (parameter.Owner != null)
                        parameter.Owner.ChangedByUser = false;


                    if (ui_adapter != null)
                        ui_adapter.MouseUp();
                }
            }
        }

        /// <summary>
        /// Entering insert mode resyncs the slider from the parameter; writes stay blocked until it
        /// is turned off.
        /// </summary>
        public void InsertParameterControlState(bool isInserting)
        {
            mIsInserting = isInserting;
            if (mIsInserting)
                SetSliderValue(Parameter);
        }

        /// <summary>
        /// The parameter's event keeps a reference to this row until it is unhooked here.
        /// </summary>
        public void Dispose()
        {
            this.ParameterSlider.ValueChanged -= ParameterSlider_ValueChanged;
            Parameter.OnValueChanged -= parameter_OnValueChanged;
        }

        public override string ToString()
        {
            return Parameter.Label + " - " + Parameter.Display;
        }
    }
}
