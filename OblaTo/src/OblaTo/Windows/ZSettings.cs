/*
 * A WPF settings panel that acts as the view for a WindowSettingsController. The controller pushes
 * device lists, header rows and current selections in through the On... callbacks, and the user's
 * picks flow back out through the SelectionChanged handlers. Audio device picks go to the settings
 * controller, while MIDI and graphics picks go straight to mApplication.Core.ZSController, so
 * Initialize must run before those lists are used. Driver-specific parameter controls are hosted
 * in SoundDriverPlaceholder, and settings are saved when the hosting window closes.
 */
using System.Windows.Controls;

using RaltaTo.Core.DspHost;
using RaltaTo.Core.Utils;

using ValraVo;
using ValraVo.Graphics.Manager;
using ValraVo.Misc;
using ValraVo.WindowsManager;
using ValraVo.WindowsManager.Windows;

using SoundEngine3;
using SoundEngine3.MIDI;

namespace OblaTo.Windows
{
    /// <summary>
    /// Interaction logic for zsettings.xaml
    /// </summary>
    public partial class ZSettings : UserControl, IWindowSettings, IWindowContent, IControlContainer, IViewer<WindowSettingsController>
    {
        IValraVoApplication mApplication;
        IWindowBase mWindow;

        public ZSettings()
        {
            InitializeComponent();
            SoundDevices.SelectionChanged += SoundDevices_SelectionChanged;
            MidiPorts.SelectionChanged += MidiPorts_SelectionChanged;
            GraphicsDevices.SelectionChanged += GraphicsDevices_SelectionChanged;

            // The controller gets this control as its view, so its callbacks land in the On...
            // methods below.
            Controller = new WindowSettingsController(this);
        }

        public WindowSettingsController Controller { get; private set; }

        public string Title { get { return "AudioSettings"; } }

        public void Initialize(IValraVoApplication application, IWindowBase window)
        {
            mApplication = application;

            mWindow = window;
            // Saving is tied to the hosting window's closing rather than to each change.
            window.OnClosing += window_OnClosing;
        }

        void window_OnClosing()
        {
            // Detaching first means a later close of the same window does not save a second time.
            mWindow.OnClosing -= window_OnClosing;
            Controller.SaveSettings();
        }

        public void OnShown(object parameter)
        {
        }

        void SoundDevices_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The list can also hold header labels from AddDeviceHeader, so anything that is not a
            // SoundDevice is ignored.
            if(SoundDevices.SelectedItem is SoundDevice)
            {
                SoundDevice device = (SoundDevice)SoundDevices.SelectedItem;

                Controller.SetSoundDevice(device);
            }
        }

        void MidiPorts_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Unlike audio, the MIDI pick bypasses the settings controller and goes to the core
            // controller; the selected item is cast to MidiInPort without a type check.
            MidiInPort port = (MidiInPort)MidiPorts.SelectedItem;
            mApplication.Core.ZSController.SetMidiDevice(port);
        }

        void GraphicsDevices_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A null selection, as after the list is cleared, is not forwarded.
            if (GraphicsDevices.SelectedItem != null)
            {
                GraphicDeviceWrapped wrapper = (GraphicDeviceWrapped)GraphicsDevices.SelectedItem;
                mApplication.Core.ZSController.SetGraphicsDevice(wrapper);
            }
        }

        #region Sound Devices
        public void OnSelectedAudioDevice(SoundEngine3.SoundDevice selected)
        {
            // Setting SelectedItem raises SelectionChanged when the selection changes, so a
            // selection pushed by the controller is also sent back through
            // SoundDevices_SelectionChanged.
            SoundDevices.SelectedItem = selected;
        }

        public void OnSelectedMidiDevice(MidiInPort selected)
        {
            // As with audio, this also fires MidiPorts_SelectionChanged and forwards the port to
            // the core controller.
            MidiPorts.SelectedItem = selected;
        }

        public void OnSelectedGraphicsDevice(GraphicDeviceWrapped selected)
        {
            GraphicsDevices.SelectedItem = selected;
        }

        public void OnAddAudioDevice(SoundDevice device)
        {
            SoundDevices.Items.Add(device);
        }

        public void OnAddAudioDeviceHeader(string header)
        {
            // Headers sit in the same Items collection as devices, in the order the controller
            // adds them.
            SoundDevices.Items.Add(AddDeviceHeader(header));
        }

        public void OnClearAudioDevices()
        {
            SoundDevices.Items.Clear();
        }
        #endregion

        #region Graphics Devices
        public void OnAddGraphicsDevice(GraphicDeviceWrapped device)
        {
            GraphicsDevices.Items.Add(device);
        }

        public void OnAddGraphicsDeviceHeader(string header)
        {
            GraphicsDevices.Items.Add(AddDeviceHeader(header));
        }

        public void OnClearGraphicsDevices()
        {
            GraphicsDevices.Items.Clear();
        }
        #endregion

        /// <summary>
        /// Builds a non-device row used as a group heading in the audio and graphics lists:
        /// disabled, small font, capped at 19 pixels high, on a mostly transparent green background
        /// (alpha 20 of 255).
        /// </summary>
        static Label AddDeviceHeader(string header)
        {
            Label label = new Label();
            label.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            label.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
            label.MaxHeight = 19;
            label.FontSize = 7;
            label.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(20, 20, 255, 20));
            label.IsEnabled = false;
            label.Content = header;
            return label;
        }

        public void OnAddMidiInDevice(MidiInPort device)
        {
            MidiPorts.Items.Add(device);
        }

        public void OnSelectedMidiInDevice(SoundEngine3.MIDI.MidiInPort selected)
        {
            MidiPorts.SelectedItem = selected;
        }

        /// <summary>
        /// Only removes the port from the list; no selection handling happens here.
        /// </summary>
        public void OnRemovedMidiInDevice(MidiInPort device)
        {
            MidiPorts.Items.Remove(device);
        }

        /// <summary>
        /// MIDI out ports are only listed; no selection handler is attached to MidiOutPorts.
        /// </summary>
        public void OnAddMidiOutDevice(MidiOutPort device)
        {
            MidiOutPorts.Items.Add(device);
        }

        public void OnRemovedMidiOutDevice(MidiOutPort device)
        {
            MidiOutPorts.Items.Remove(device);
        }

        #region IControlContainer implementation
        public void OnControlAdded(IParameterControl control)
        {
            // Parameter controls must be WPF UIElements, otherwise the cast throws
            // InvalidCastException.
            SoundDriverPlaceholder.Children.Add((System.Windows.UIElement)control);
        }

        public void OnControlRemoved(IParameterControl control)
        {
            SoundDriverPlaceholder.Children.Remove((System.Windows.UIElement)control);
        }

        public void OnControlsCleared()
        {
            SoundDriverPlaceholder.Children.Clear();
        }
        #endregion

        private void Button_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // OnBenchmarkResult is passed as the callback that receives the benchmark's text.
            mApplication.Core.ZSController.RunBenchmarkSync(10000, OnBenchmarkResult);
        }

        void OnBenchmarkResult(string result)
        {
            // A null result leaves the previous text in DeviceInfo.
            if(result != null)
                DeviceInfo.Text = result;
        }
    }
}
