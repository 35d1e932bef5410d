/*
 * Binds a slider, a label and a display text to one numeric parameter in both directions. Moving
 * the slider writes the new raw value to the parameter, marked as user-originated. Value and label
 * change events from the parameter are posted to the control's dispatcher to refresh the display
 * and slider. SliderMouseUp lets owners react when the user releases the slider. Dispose detaches
 * both event handlers and clears Parameter.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SoundEngine3;
using SoundEngine3.DspPlugins.Meta;
using RaltaTo.Core.DspHost;

namespace OblaTo.Controls.Sub
{
    /// <summary>
    /// Interaction logic for ParameterListboxItem.xaml
    /// </summary>
    public partial class ParameterListboxItem : UserControl, IParameterControl, IDisposable
    {
        /// <summary>
        /// Raised when the mouse button is released over the slider.
        /// </summary>
        public event Action SliderMouseUp;

        public ParameterProperties Parameter { get; private set; }

        /// <summary>
        /// Default constructor. Causes optional initialization of components.
        /// </summary>
        /// <param name="parameter">Parameter to initialize from.</param>
        public ParameterListboxItem(ParameterProperties parameter)
        {
            InitializeComponent();
            ParameterLabel.Text = parameter.Label;
            ParameterDisplay.Text = parameter.Display;
            double min = parameter.MinValue;
            double max = parameter.MaxValue;
            double rawValue = parameter.RawValue;
            // Setting Minimum, Maximum and Value can raise the slider's ValueChanged event.
            // Parameter is assigned only afterwards, so the slider handler sees null then and
            // writes nothing back.
            ParameterSlider.Minimum = min;
            ParameterSlider.Maximum = max;
            ParameterSlider.Value = rawValue;

            parameter.OnValueChanged += parameter_OnValueChanged;
            parameter.OnLabelChanged += Parameter_OnLabelChanged;
            Parameter = parameter;

        }

        private void Parameter_OnLabelChanged(ParameterProperties obj)
        {
            // Marshals the update onto the control's dispatcher, so UI elements are touched on
            // their owning thread whatever thread raised the event.
            Dispatcher.InvokeAsync(() =>
            {
                ParameterLabel.Text = obj.Label;
            });
        }

        /// <summary>
        /// Occurs upon parameter value changing. Updates internal display to contain appropriate information.
        /// </summary>
        /// <param name="parameter">Parameter to get display information from</param>
        void parameter_OnValueChanged(ParameterProperties parameter)
        {
            // display value
            Dispatcher.InvokeAsync(() =>
            {
                ParameterDisplay.Text = parameter.Display;
                // When the slider already holds this value, WPF raises no ValueChanged event, so
                // no write back occurs.
                ParameterSlider.Value = parameter.RawValue;
            });
        }
        

        private void ParameterSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            var parameter = Parameter;
            if (parameter != null)
            {
                // Flags the assignment as user-originated only for its duration.
                parameter.ChangedByUser(true);
                parameter.RawValue =  e.NewValue;
                parameter.ChangedByUser(false);
            }
        }

        #region IParameterControl Members

        public void InsertParameterControlState(bool isInserting)
        {
        }

        #endregion

        private void ParameterSlider_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (SliderMouseUp != null)
                SliderMouseUp();
        }

        #region IDisposable Members

        /// <summary>
        /// With Parameter set to null, any later slider movement is ignored by the null check in
        /// ParameterSlider_ValueChanged.
        /// </summary>
        public void Dispose()
        {
            Parameter.OnValueChanged -= parameter_OnValueChanged;
            Parameter.OnLabelChanged -= Parameter_OnLabelChanged;
            Parameter = null;
        }

        #endregion
    }
}
