/*
 * A WPF toolbar that forwards transport, tempo, pitch, undo/redo and feedback actions to the
 * application core, and mirrors engine state back into its controls. Construction does nothing;
 * Initialize must run first, to build the XAML elements, feed the oscilloscope, subscribe to GUI
 * update ticks, register the toolbar with the controller's host and preload the icons. After that
 * the controller calls the On* methods to swap icons and sync the tempo and pitch controls. The
 * click and value-changed handlers send user input the other way.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using SharpDepend;
using SharpDepend.Classes;
using RaltaTo.Core;
using ValraVo;
using ValraVo.ApplicationInterface;
using OblaTo.Controls.Sub;
using Application = System.Windows.Application;
using Clipboard = System.Windows.Clipboard;

namespace OblaTo.Controls {
    /// <summary>
    /// Interaction logic for ZToolbar.xaml
    /// </summary>
    public partial class ZToolbar : IToolbarInterface
    {
        private const string LoginText = "Login";
        private IValraVoApplication mApplication;

        private BitmapImage mImagePause;
        private BitmapImage mImagePlay;
        private BitmapImage mImageRecordOn;
        private BitmapImage mImageRecordOff;

        /// <summary>
        /// This always returns null, so the toolbar exposes no image through this property.
        /// </summary>
        public string Image {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// InitializeComponent is deferred to Initialize, so every named element is null until
        /// Initialize has run.
        /// </summary>
        public ZToolbar() {
        }

        public void Initialize(IValraVoApplication application) {
            mApplication = application;

            // This must come before the following lines, because they use named XAML elements such
            // as MainAudioOsciloscope.
            InitializeComponent();

            Name = "Toolbar";

            MainAudioOsciloscope.Initialize(application);
            MainAudioOsciloscope.AudioLeft = mApplication.Core.SoundEngine.Mixerboard.MasterMixerChannel.VisualatorAudioLeft;
            // Each core GUI tick refreshes the bar/beat clock through this handler.
            mApplication.Core.OnGUIUpdate += RaltaToApplication_OnGUIUpdate;

            // Registering here lets the controller call OnPlay, OnRecord, OnTempoChanged and the
            // other callbacks on this instance.
            mApplication.Core.ZSController.HostApplication.ToolbarInterface = this;

            // The four icons are built once and then reused by the On* callbacks, which only swap
            // the Source of the image buttons.
            mImagePause = new BitmapImage();
            mImagePause.BeginInit();
            mImagePause.UriSource = new Uri("pack://application:,,,/Images/Icons/musicmenu_pause.png");
            mImagePause.EndInit();

            mImagePlay = new BitmapImage();
            mImagePlay.BeginInit();
            mImagePlay.UriSource = new Uri("pack://application:,,,/Images/Icons/musicmenu_play.png");
            mImagePlay.EndInit();

            mImageRecordOff = new BitmapImage();
            mImageRecordOff.BeginInit();
            mImageRecordOff.UriSource = new Uri("pack://application:,,,/Images/Icons/musicmenu_record_1.png");
            mImageRecordOff.EndInit();

            mImageRecordOn = new BitmapImage();
            mImageRecordOn.BeginInit();
            mImageRecordOn.UriSource = new Uri("pack://application:,,,/Images/Icons/musicmenu_record_2.png");
            mImageRecordOn.EndInit();

            MainAudioOsciloscope.Osciloscope.Graphics.ManualGraphicsDevice = GraphicsDisplayHelper.CreateGraphic(Manager.GraphicsDisplayManager, "Software");
        }

        public void OnFocus() {
        }

        public void OnUnfocus() {
        }

        void RaltaToApplication_OnGUIUpdate() {
            // The position is divided by the resolution to give quarter-note beats; the lines
            // below assume four beats to a bar and four parts to a beat. For example, t = 18.75
            // gives bars 4, beats 18 % 4 + 1 = 3 and beatParts 75 % 4 + 1 = 4.
            double t = mApplication.Core.Time.PpqPosition / mApplication.Core.Time.PpqResolution;
            int bars = (int)(t / 4);
            int beats = ((int)t % 4) + 1;
            int beatParts = ((int)(t * 4) % 4) + 1;

            // TimeSpan is used only as a three-field carrier: bars go in the hours slot, beats in
            // minutes and beat parts in seconds.
            ClockTimer.Time = new TimeSpan(bars, beats, beatParts);
        }

        private void BPMControl_OnValueChanged(object sender, int bpm) {
            mApplication.Core.ZSController.Tempo = bpm;
        }

        private void GlobalPitchControl_OnValueChanged(object sender, int globalPitch) {
            mApplication.Core.Time.GlobalPitch = globalPitch;
        }

        private void ButtonPlay_Click(object sender, System.Windows.RoutedEventArgs e) {
            mApplication.Core.ZSController.Play();
        }

        private void ButtonStop_Click(object sender, System.Windows.RoutedEventArgs e) {
            mApplication.Core.ZSController.Stop();
        }

        private void ButtonRecord_Click(object sender, System.Windows.RoutedEventArgs e) {
            mApplication.Core.ZSController.Record();
        }

        private void Undo_Click(object sender, System.Windows.RoutedEventArgs e) {
            mApplication.Core.UndoRedo.Undo();
        }

        private void Redo_Click(object sender, System.Windows.RoutedEventArgs e) {
            mApplication.Core.UndoRedo.Redo();
        }

        private void SendFeedback_Click(object sender, System.Windows.RoutedEventArgs e) {
            mApplication.Core.ZSController.ShowFeedbackWindow();
        }

        /// <summary>
        /// While playing, the button shows the pause icon, because its next press pauses.
        /// </summary>
        public void OnPlay() {
            PlayPauseButton.Source = mImagePause;
        }

        public void OnPause() {
            PlayPauseButton.Source = mImagePlay;
        }

        public void OnStop() {
            PlayPauseButton.Source = mImagePlay;
        }

        public void OnRecord() {
            RecordImageButton.Source = mImageRecordOn;
        }

        public void OnStopRecord() {
            RecordImageButton.Source = mImageRecordOff;
        }

        /// <summary>
        /// The cast truncates toward zero, so a tempo of 120.7 shows as 120.
        /// </summary>
        public void OnTempoChanged(double value) {
            BPMControl.Value = (int)value;
        }

        public void OnGlobalPitchChanged(double value) {
            GlobalPitchControl.Value = (int)value;
        }

        public void OnLoggedAs(string loggedAs) {
        }

        private void LoginAsButton_Click(object sender, System.Windows.RoutedEventArgs e) {
            mApplication.Core.ZSController.ShowCurrentUserWebpage();
        }

        /// <summary>
        /// Alpha is passed straight through as the notifier's opacity, so the caller controls the
        /// fade.
        /// </summary>
        public void OnUserInfo(string info, double alpha) {
            Notifier.Opacity = alpha;
            Notifier.Text = info;
        }
    }
}
