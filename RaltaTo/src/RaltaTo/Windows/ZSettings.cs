/*
 * A tabbed settings window with Audio, Midi ports and Device info tabs, driven by a
 * WindowSettingsController that calls back through the IWindowSettings members to clear, add and
 * select sound, graphics and MIDI devices. Taps on list entries go the other way: a sound device
 * selection goes to the controller, while MIDI-in and graphics selections go straight to the
 * application's ZSController. Sound driver parameter controls are placed in a placeholder under
 * the audio list, and their parameters are tracked so that event calling can be switched off for
 * them. The Device info tab shows the version, environment statistics and soft-exception counts,
 * refreshed on Initialize and on each show, and a benchmark result replaces that text. Settings
 * are saved when the host window closes.
 */
using System;
using System.Windows.Input;
using System.Collections.Generic;
using System.Text;
using SharpDepend;
using SoundEngine3.DspPlugins.Meta;
using RaltaTo.Classes;
using RaltaTo.Classes.Primitives;
using Xamarin.Forms;
using ValraVo;
using ValraVo.Misc;
using ValraVo.WindowsManager;
using ValraVo.WindowsManager.Windows;
using ValraVo.Graphics.Manager;
using SoundEngine3;
using RaltaTo.Core.Utils;
using SoundEngine3.MIDI;

namespace RaltaTo.Windows
{
    class ZSettings : TabControl, IWindowSettings
    {
        /// <summary>
        /// Created in the constructor with this window as its view, and never replaced, because the
        /// setter is private.
        /// </summary>
        public WindowSettingsController Controller { get; private set; }

        ValraVo.IValraVoApplication mApplication;
        ValraVo.WindowsManager.IWindowBase mWindow;

        StackLayout SoundDriverPlaceholder;
        Editor info;

        internal SimpleListBox SoundDevices;
        internal ListBox MidiInPorts, MidiOutPorts;
        internal SimpleListBox GraphicsDevices;

        public string Title { get { return "AudioSettings"; } }

        /// <summary>
        /// Parameters of the controls currently in SoundDriverPlaceholder. OnControlAdded,
        /// OnControlRemoved and OnControlsCleared keep this list in step with the placeholder's
        /// children.
        /// </summary>
        List<ParameterProperties> mParameters = new List<ParameterProperties>();

        public ZSettings()
        {
            Controller = new WindowSettingsController(this);

            SoundDevices = new SimpleListBox("Sound devices");
            MidiInPorts = new ListBox(XamarinFormsHelper.ResourceImage("Images/Icons/piano.png"), "Midi in ports");
            MidiOutPorts = new ListBox(XamarinFormsHelper.ResourceImage("Images/Icons/piano.png"), "Midi out ports");
            GraphicsDevices = new SimpleListBox("Graphics devices");

            SoundDevices.BackgroundColor = GlobalColors.ZGlobalGridColor2;
            MidiInPorts.BackgroundColor = GlobalColors.ZGlobalGridColor2;
            MidiOutPorts.BackgroundColor = GlobalColors.ZGlobalGridColor2;
            GraphicsDevices.BackgroundColor = GlobalColors.ZGlobalGridColor2;

            SoundDriverPlaceholder = new StackLayout();

            // Two equal star rows: the device list on top and the sound driver parameter controls
            // below.
            var grid = new Grid();
            grid.RowDefinitions.Add(new RowDefinition());
            grid.RowDefinitions.Add(new RowDefinition());

            grid.Children.Add(SoundDevices);
            // Only the placeholder needs a row set, because SoundDevices stays in the default row
            // 0.
            Grid.SetRow(SoundDriverPlaceholder, 1);
            grid.Children.Add(SoundDriverPlaceholder);

            this.Add(new TabItem()
            {
                Content = grid,
                Header = "Audio"
            });

            grid = new Grid();
            grid.RowDefinitions.Add(new RowDefinition());
            grid.RowDefinitions.Add(new RowDefinition());
            grid.Children.Add(MidiInPorts);
            Grid.SetRow(MidiOutPorts, 1);
            grid.Children.Add(MidiOutPorts);


            this.Add(new TabItem()
            {
                Content = grid,
                Header = "Midi ports",
            });



            this.Add(InitBenchmark());


            // Each size change of the placeholder switches event calling off again on every
            // tracked parameter.
            this.SoundDriverPlaceholder.SizeChanged += SoundDriverPlaceholder_SizeChanged;
        }

        TabItem InitBenchmark()
        {
            var grid = new Grid();
            // A fixed 60-unit row holds the button, and the editor fills the remaining space.
            grid.RowDefinitions.Add(new RowDefinition() { Height = 60 });
            grid.RowDefinitions.Add(new RowDefinition());


            info = new Editor();
            info.TextColor = GlobalColors.ButtonTextColor;

            var b = new ZButton();
            b.Text = "Run benchmark";
            b.Clicked += RunBenchmark_Clicked;

            grid.Children.Add(b);
            Grid.SetRow(b, 0);

            grid.Children.Add(info);
            Grid.SetRow(info, 1);

            return new TabItem()
            {
                Content = grid,
                Header = "Device info"
            };
        }

        /// <summary>
        /// Rebuilds the whole text on each call. It reads mApplication, so it is only usable after
        /// Initialize.
        /// </summary>
        void UpdateInfo()
        {
            var sb = new StringBuilder();
            sb.AppendLine("Caltenex Studio Version: " + mApplication.GetVersion());
            sb.AppendLine("App memory used: " + SharpDepend.Manager.EnviromentStatisticsManager.EnviromentStatistics.AppMemoryUsed);
            sb.AppendLine("CPU Cores: " + SharpDepend.Manager.EnviromentStatisticsManager.EnviromentStatistics.CPUProcessors);
            sb.AppendLine("CPU Speed: " + SharpDepend.Manager.EnviromentStatisticsManager.EnviromentStatistics.CPUSpeed);
            sb.AppendLine("Device: " + SharpDepend.Manager.EnviromentStatisticsManager.EnviromentStatistics.Device);
            sb.AppendLine("TotalMemory: " + SharpDepend.Manager.EnviromentStatisticsManager.EnviromentStatistics.TotalMemory);

            var tags = SharpDepend.Log.GetSoftExceptionTags();

            // The soft-exception section is appended only when at least one tag exists. Each tag
            // adds one line per key/count pair, for example a key X with count 3 gives "tag:
            // X(3)".
            if (tags.Count > 0)
            {
                sb.AppendLine();
                sb.AppendLine("Debug soft exceptions");

                foreach (var tag in tags)
                {

                    foreach (var t in SharpDepend.Log.GetSoftExceptionCount(tag))
                    {
                        sb.AppendLine("tag: " + t.Key + "(" + t.Value + ")");
                    }

                }
            }

            info.Text = sb.ToString();
        }

        void RunBenchmark_Clicked(object sender, EventArgs e)
        {
            // OnBenchmarkResult is passed as the completion callback, and its text replaces the
            // device info.
            mApplication.Core.ZSController.RunBenchmarkSync(10000, OnBenchmarkResult);
        }

        void OnBenchmarkResult(string result)
        {
            // A null result leaves the previous text in place.
            if (result != null)
            {
                info.Text = result;
            }
        }


        #region IWindow Related

        /// <summary>
        /// UpdateInfo is called only after mApplication is stored, because it reads the version
        /// from it. The OnClosing subscription ties saving to the host window's lifetime.
        /// </summary>
        public void Initialize(IValraVoApplication application, IWindowBase window)
        {
            mApplication = application;
            mWindow = window;
            window.OnClosing += window_OnClosing;

            UpdateInfo();
        }

        public void OnShown(object parameter)
        {
            UpdateInfo();

        }
        #endregion

        void window_OnClosing()
        {
            // Persists whatever the controller currently holds each time the host window closes.
            Controller.SaveSettings();
        }

        void SoundDevices_SelectionChanged(object item)
        {
            // A string payload is ignored. Anything else is cast to SoundDevice, so a payload of
            // any other type would throw InvalidCastException.
            if (item is string)
            {
                return;
            }

            var device = (SoundDevice)item;

            Controller.SetSoundDevice(device);
        }

        void MidiPorts_SelectionChanged(object item)
        {
            if (item is string)
            {
                return;
            }
            // Same rule as for sound devices: non-string payloads must be MidiInPort instances.
            var device = (MidiInPort)item;
            mApplication.Core.ZSController.SetMidiDevice(device);
        }

        void GraphicsDevices_SelectionChanged(object item)
        {
            if (item is string)
            {
                return;
            }


            // A null item is not a string, so it is filtered here to keep null away from
            // SetGraphicsDevice.
            if (item != null)
            {
                GraphicDeviceWrapped device = (GraphicDeviceWrapped)item;
                mApplication.Core.ZSController.SetGraphicsDevice(device);
            }
        }

        #region IWindowSettings Members

        public void OnAddAudioDevice(SoundDevice device)
        {
            // The entry shows the device's ToString text, and a tap routes the device object to
            // SoundDevices_SelectionChanged.
            SoundDevices.Add(device.ToString(), device, item => SoundDevices_SelectionChanged(item));
        }

        /// <summary>
        /// Headers are not shown in this window.
        /// </summary>
        public void OnAddAudioDeviceHeader(string header)
        {
        }

        public void OnAddGraphicsDevice(GraphicDeviceWrapped device)
        {
            GraphicsDevices.Add(device.ToString(), device, item => GraphicsDevices_SelectionChanged(item));
        }

        public void OnAddGraphicsDeviceHeader(string header)
        {

        }

        public void OnAddMidiInDevice(SoundEngine3.MIDI.MidiInPort device)
        {
            MidiInPorts.Add(device.ToString(), device, item => MidiPorts_SelectionChanged(item));
        }

        public void OnAddMidiOutDevice(SoundEngine3.MIDI.MidiOutPort device)
        {
            // Out ports are listed, but tapping one does nothing.
            MidiOutPorts.Add(device.ToString(), device, item => { });
        }

        public void OnRemovedMidiInDevice(SoundEngine3.MIDI.MidiInPort device)
        {
            MidiInPorts.Remove(device);
        }

        public void OnRemovedMidiOutDevice(SoundEngine3.MIDI.MidiOutPort device)
        {
            MidiOutPorts.Remove(device);
        }

        public void OnClearAudioDevices()
        {
            SoundDevices.Clear();
        }

        public void OnClearGraphicsDevices()
        {
            GraphicsDevices.Clear();
        }

        public void OnSelectedAudioDevice(SoundDevice selected)
        {
            SoundDevices.SelectedItem = selected;
        }

        public void OnSelectedGraphicsDevice(GraphicDeviceWrapped selected)
        {
            GraphicsDevices.SelectedItem = selected;
        }

        public void OnSelectedMidiInDevice(SoundEngine3.MIDI.MidiInPort selected)
        {
            MidiInPorts.SelectedItem = selected;
        }
        #endregion

        #region IControlContainer Members

        public void OnControlAdded(RaltaTo.Core.DspHost.IParameterControl control)
        {
            // Event calling is switched off before the control is shown or tracked.
            control.Parameter.CallEvents = false;

            // The cast requires every parameter control to be a Xamarin.Forms View, otherwise it
            // throws InvalidCastException.
            SoundDriverPlaceholder.Children.Add((View)control);
            mParameters.Add(control.Parameter);
        }

        public void OnControlRemoved(RaltaTo.Core.DspHost.IParameterControl control)
        {
            SoundDriverPlaceholder.Children.Remove((View)control);
            mParameters.Remove(control.Parameter);
        }

        public void OnControlsCleared()
        {
            // Clearing both collections keeps mParameters matching the placeholder's children.
            SoundDriverPlaceholder.Children.Clear();
            mParameters.Clear();
        }

        #endregion

        void SoundDriverPlaceholder_SizeChanged(object sender, EventArgs e)
        {
            // Runs after every resize and resets CallEvents to false on all tracked parameters.
            foreach (var p in mParameters)
            {
                p.CallEvents = false;
            }
        }

    }
}
