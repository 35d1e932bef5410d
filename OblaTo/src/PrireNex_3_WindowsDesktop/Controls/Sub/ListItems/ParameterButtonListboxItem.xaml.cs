/*
 * Shows a DSP parameter as a labelled toggle button. The constructor subscribes to the parameter's
 * value and label events, and Dispose removes those handlers. Updates from those events are
 * marshalled to the UI thread through Dispatcher.InvokeAsync. A click flips ButtonValue between
 * ChangedByUser(true) and ChangedByUser(false). An outside value change marks the button pressed
 * when RawValue truncates to 1, and the pressed state is drawn orange.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using SoundEngine3.DspPlugins.Meta;
using RaltaTo.Core.DspHost;

namespace PrireNex_3_WindowsDesktop.Controls.Sub.ListItems
{
  public partial class ParameterButtonListboxItem : UserControl, IParameterControl, IDisposable
  {
    public event Action SliderMouseUp;

    private ButtonParameter mButtonParameter;
    /// <summary>
    /// Saved so the unpressed state can restore the button's original brush.
    /// </summary>
    private Brush mOriginalBackground;
    private bool mButtonState;

    public ParameterButtonListboxItem(ParameterProperties parameter)
    {
      InitializeComponent();

      parameter.OnValueChanged += parameter_OnValueChanged;
      parameter.OnLabelChanged += Parameter_OnLabelChanged;

      Parameter = parameter;
      // Later methods use this without a null check, so the parameter is expected to be a
      // ButtonParameter.
      mButtonParameter = parameter as ButtonParameter;

      ParameterLabel.Text = parameter.Label;
      ParameterButton.Content = parameter.Display;
      mOriginalBackground = ParameterButton.Background;

      UpdateDisplay(mButtonParameter);
    }

    public ParameterProperties Parameter { get; set; }

    public void Dispose()
    {
      Parameter.OnValueChanged -= parameter_OnValueChanged;
      Parameter.OnLabelChanged -= Parameter_OnLabelChanged;

      // After this, the click handler does nothing because Parameter is null.
      Parameter = null;
    }

    public void InsertParameterControlState(bool isInserting)
    { }

    private void Parameter_OnLabelChanged(ParameterProperties parameter)
    {
      this.Dispatcher.InvokeAsync(() => ParameterLabel.Text = parameter.Label);
    }

    private void parameter_OnValueChanged(ParameterProperties parameter)
    {
      this.Dispatcher.InvokeAsync(() =>
      {
        UpdateDisplay(parameter);

        // RawValue is truncated, e.g. 0.9 gives 0 and unpressed, 1.0 gives pressed.
        SetButtonState((int)parameter.RawValue == 1);
      });
    }

    private void ParameterSlider_MouseUp(object sender, MouseButtonEventArgs e)
    {
      SliderMouseUp?.Invoke();
    }

    private void ParameterSlider_SelectionChanged(object sender, RoutedEventArgs e)
    {
      var param = Parameter;

      if (param != null)
      {
        // The surrounding calls mark the value change as user-initiated.
        param.ChangedByUser(true);

        var newState = !mButtonParameter.ButtonValue;

        mButtonParameter.ButtonValue = newState;

        SetButtonState(newState);

        param.ChangedByUser(false);
      }
    }

    private void SetButtonState(bool pressed)
    {
      mButtonState = pressed;

      if (pressed == false)
      {
        ParameterButton.Background = mOriginalBackground;
        mButtonParameter.ButtonValue = false;
        ParameterButton.Content = mButtonParameter.Display;
      }
      else
      {
        ParameterButton.Background = Brushes.Orange;
        mButtonParameter.ButtonValue = true;
        ParameterButton.Content = mButtonParameter.Display;
      }

      mButtonParameter.ButtonValue = pressed;
      UpdateDisplay(mButtonParameter);
    }

    private void UpdateDisplay(ParameterProperties parameter)
    {
      // A non-blank ButtonText is a fixed caption; otherwise the parameter's Display text is
      // shown.
      if (string.IsNullOrWhiteSpace(mButtonParameter.ButtonText))
      {
        ParameterButton.Content = parameter.Display;
      }
      else
      {
        ParameterButton.Content = mButtonParameter.ButtonText;
      }
    }
  }
}
