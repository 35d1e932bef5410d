/*
 * A combo box tied to one ParameterProperties. The constructor builds the items from enum names or
 * from an integer range. List position k stands for raw value MinValue + k in both directions.
 * User selections write RawValue under ChangedByUser(true)/(false). Parameter events are
 * marshalled to the dispatcher to refresh the label, display and selection. Dispose detaches from
 * the parameter's events.
 */
namespace OblaTo.Controls.Sub
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using SoundEngine3.DspPlugins.Meta;
    using RaltaTo.Core.DspHost;

    /// <summary>
    /// Interaction logic for ParameterComboboxListboxItem.xaml
    /// </summary>
    public partial class ParameterComboboxListboxItem : UserControl, IParameterControl
    {
        /// <summary>
        /// Is raised when the mouse button is released over the combo box
        /// </summary>
        public event Action SliderMouseUp;

        /// <summary>
        /// Gets the parameter instance
        /// </summary>
        public ParameterProperties Parameter { get; private set; }

        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="parameter">Parameter instance to use for this control</param>
        public ParameterComboboxListboxItem(ParameterProperties parameter)
        {
            InitializeComponent();

            // Initialize
            ParameterLabel.Text = parameter.Label;
            // Leading underscores are stripped from the display text, as they are from enum names
            // below.
            ParameterDisplay.Text = parameter.Display.TrimStart('_');
            var value = (int)parameter.RawValue;
            
            // The handlers are subscribed before Parameter is assigned at the end. The
            // SelectedIndex assignment below therefore raises SelectionChanged while Parameter is
            // still null, so the initial selection is not written back.
            parameter.OnValueChanged += parameter_OnValueChanged;
            parameter.OnLabelChanged += Parameter_OnLabelChanged;

            if(parameter is IEnumParameter)
            {
                var indices = (parameter as IEnumParameter).GetIndices();
                // This loop stops before MaxValue. With MinValue 0 and MaxValue 3, it adds the
                // names for indices[0], indices[1] and indices[2].
                for (int i = (int)parameter.MinValue; i < (int)parameter.MaxValue; i++)
                {
                    var name = (parameter as IEnumParameter).GetValue((int)indices[i]);
                    ParameterSlider.Items.Add(name.TrimStart('_'));
                }
            }
            else
            {
                // This loop includes MaxValue. With MinValue 1 and MaxValue 4, it adds 1, 2, 3 and
                // 4, so position k shows MinValue + k.
                for(int i = (int)parameter.MinValue; i <= (int)parameter.MaxValue; i++)
                {
                    ParameterSlider.Items.Add(i);
                }
            }
            // For example, raw value 3 with MinValue 1 selects index 2.
            ParameterSlider.SelectedIndex = value - (int)parameter.MinValue;

            Parameter = parameter;
        }

        private void Parameter_OnLabelChanged(ParameterProperties parameter)
        {
            this.Dispatcher.InvokeAsync(() =>
            {
                this.ParameterLabel.Text = parameter.Label;
            });
        }

        private void ParameterSlider_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            var parameter = this.Parameter;
            if (parameter != null)
            {
                // Only the RawValue assignment happens while ChangedByUser is true. The selection
                // index is mapped back by adding MinValue.
                parameter.ChangedByUser(true);
                parameter.RawValue = ParameterSlider.SelectedIndex + (int)parameter.MinValue;
                parameter.ChangedByUser(false);
            }
        }

        private void parameter_OnValueChanged(SoundEngine3.DspPlugins.Meta.ParameterProperties parameter)
        {
            // The update is queued on the control's dispatcher, so the handler can be raised from
            // any thread. When SelectedIndex actually changes here,
            // ParameterSlider_SelectionChanged runs and writes the same raw value back.
            this.Dispatcher.InvokeAsync(() =>
            {
                this.ParameterDisplay.Text = parameter.Display.TrimStart('_');
                ParameterSlider.SelectedIndex = (int)parameter.RawValue - (int)parameter.MinValue;
            });
        }

        

        public void InsertParameterControlState(bool isInserting)
        {
            
        }

        private void ParameterSlider_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (this.SliderMouseUp != null)
            {
                this.SliderMouseUp();
            }
        }




        /// <summary>
        /// Dispose unsubscribes from the instance the constructor attached to. With Parameter set
        /// to null, later selection changes are ignored.
        /// </summary>
        public void Dispose()
        {
            Parameter.OnValueChanged -= parameter_OnValueChanged;
            Parameter.OnLabelChanged -= Parameter_OnLabelChanged;
            Parameter = null;
        }
    }
}
