/*
 * Builds a horizontally scrolling toolbar with transport buttons, a clock, the master oscilloscope
 * and spinboxes for tempo and global pitch. The constructor only lays out the controls. Initialize
 * must run before any click, because every handler reaches the application through mApplication.
 * Initialize registers the toolbar with the host, so the controller calls back OnPlay, OnRecord,
 * OnTempoChanged and the others to swap icons and spinbox values. It also hooks the GUI update
 * event, which redraws the clock from the song position.
 */
using RaltaTo.Classes;
using RaltaTo.Classes.Primitives;
using RaltaTo.Controls.Sub;
using Xamarin.Forms;
using ValraVo;
using ValraVo.ApplicationInterface;

namespace RaltaTo.Controls
{
    public class ZToolbar : ScrollView, IToolbarInterface, IPage
    {
        private const string LoginText = "Login";
        /// <summary>
        /// Sizes are in layout units. The Android pair replaces these when Device.OS reports
        /// Android, and display widths are 128 plus a margin.
        /// </summary>
        private const double BUTTON_WIDTH_other = 53;
        private const double BUTTON_WIDTH_android = 45;
        private const double DISPLAYS_WIDTH_other = 128 + 8;
        private const double DISPLAYS_WIDTH_android = 128 + 12;
        private IValraVoApplication mApplication;

        /// <summary>
        /// Both icon pairs are loaded once, so the state callbacks only swap references.
        /// </summary>
        private ImageSource mImagePlay = XamarinFormsHelper.ResourceImage("Images/Icons/musicmenu_play.png");
        private ImageSource mImagePause = XamarinFormsHelper.ResourceImage("Images/Icons/musicmenu_pause.png");
        private ImageSource mImageRecord = XamarinFormsHelper.ResourceImage("Images/Icons/musicmenu_record_2.png");
        private ImageSource mImageRecordOff = XamarinFormsHelper.ResourceImage("Images/Icons/musicmenu_record_1.png");


        private ZButton play;
        private ZButton stop;
        private ZButton record;

        private IntegerSpinbox tempo;

        private ZButton undo;
        private ZButton redo;

        private IntegerSpinbox globalPitch;

        private ZButton sendFeedback;
        private ZButton loggedAsButton;

        public AudioOcsilator MainAudioOsciloscope { get; private set; }
        public Clock ClockTimer { get; private set; }

        public ZToolbar()
        {
            var mCont = new StackLayout();
            mCont.SetXHeight(60);
            mCont.Orientation = StackOrientation.Horizontal;
            Content = mCont;

            // Horizontal scrolling lets the fixed-width row run past the screen edge instead of
            // being squeezed.
            Orientation = ScrollOrientation.Horizontal;

            double buttonWidth = BUTTON_WIDTH_other;
            double displaysWidth = DISPLAYS_WIDTH_other;

            if (Device.OS == TargetPlatform.Android)
            {
                buttonWidth = BUTTON_WIDTH_android;
                displaysWidth = DISPLAYS_WIDTH_android;
            }

            // Each button is square, with buttonWidth used for both sides.
            play = new ZButton();
            play.SetXWidth(buttonWidth);
            play.SetXHeight(buttonWidth);
            play.Image = mImagePlay;
            play.Clicked += ButtonPlay_Click;
            mCont.Children.Add(play);

            stop = new ZButton();
            stop.SetXWidth(buttonWidth);
            stop.SetXHeight(buttonWidth);
            stop.Image = XamarinFormsHelper.ResourceImage("Images/Icons/musicmenu_stop.png");
            stop.Clicked += ButtonStop_Click;
            mCont.Children.Add(stop);

            record = new ZButton();
            record.SetXWidth(buttonWidth);
            record.SetXHeight(buttonWidth);
            record.Image = mImageRecordOff;
            record.Clicked += ButtonRecord_Click;
            mCont.Children.Add(record);

            ClockTimer = new Clock();
            ClockTimer.SetXWidth(displaysWidth);
            mCont.Children.Add(ClockTimer);

            // This oscilloscope has no visualizer yet, so its audio buffers can only be assigned
            // after Initialize.
            MainAudioOsciloscope = new AudioOcsilator();
            MainAudioOsciloscope.SetXWidth(displaysWidth);
            MainAudioOsciloscope.BackgroundColor = GlobalColors.OscilatorBackgroundColor;
            mCont.Children.Add(MainAudioOsciloscope);

            tempo = new IntegerSpinbox();
            // Spinbox changes go to the controller's Tempo. OnTempoChanged pushes controller
            // values back here.
            tempo.MinimumValue = 1;
            tempo.MaximumValue = 999;
            tempo.SetXWidth(displaysWidth);
            tempo.OnValueChanged += BPMControl_OnValueChanged;
            mCont.Children.Add(tempo);

            undo = new ZButton();
            undo.SetXWidth(buttonWidth);
            undo.SetXHeight(buttonWidth);
            undo.Image = XamarinFormsHelper.ResourceImage("Images/Icons/undo.png");
            undo.Clicked += Undo_Click;
            mCont.Children.Add(undo);

            redo = new ZButton();
            redo.SetXWidth(buttonWidth);
            redo.SetXHeight(buttonWidth);
            redo.Image = XamarinFormsHelper.ResourceImage("Images/Icons/redo.png");
            redo.Clicked += Redo_Click;
            mCont.Children.Add(redo);

            globalPitch = new IntegerSpinbox();
            // This range bounds the value written to Core.Time.GlobalPitch.
            globalPitch.MinimumValue = -12;
            globalPitch.MaximumValue = 12;
            globalPitch.SetXWidth(displaysWidth);
            globalPitch.OnValueChanged += GlobalPitch_OnValueChanged;
            mCont.Children.Add(globalPitch);
        }

        private void LoggedAs_Clicked(object sender, System.EventArgs e)
        {
            mApplication.Core.ZSController.ShowCurrentUserWebpage();
        }

        private void SendFeedback_Clicked(object sender, System.EventArgs e)
        {
            mApplication.Core.ZSController.ShowFeedbackWindow();
        }
        private void BPMControl_OnValueChanged(object sender, int bpm)
        {
            mApplication.Core.ZSController.Tempo = bpm;
        }

        private void GlobalPitch_OnValueChanged(object sender, int globalPitch)
        {
            mApplication.Core.Time.GlobalPitch = globalPitch;
        }

        #region IToolbarInterface

        public string Name { get { return "Toolbar"; } }
        /// <summary>
        /// Setting this hides or shows the whole toolbar together with oscilloscope rendering. The
        /// getter reports only the oscilloscope flag.
        /// </summary>
        internal bool RenderSaveOscilator
        {
            get
            {
                return MainAudioOsciloscope.RenderEnable;
            }
            set
            {
                MainAudioOsciloscope.RenderEnable = value;
                IsVisible = value;
            }
        }

        public string Image { get { return null; } }
        public string DebugText { get { return string.Empty; } set { } }

        /// <summary>
        /// The oscilloscope must be initialized before its buffers are assigned, since its setters
        /// forward to the visualizer that call creates. The master channel's visualizer arrays are
        /// handed over as references, not copied by this code.
        /// </summary>
        public void Initialize(IValraVoApplication application)
        {
            mApplication = application;
            mApplication.Core.OnGUIUpdate += RaltatoApplication_OnGUIUpdate;
            mApplication.Core.ZSController.HostApplication.ToolbarInterface = this;

            MainAudioOsciloscope.Initialize(application);
            MainAudioOsciloscope.AudioLeft = mApplication.Core.SoundEngine.Mixerboard.MasterMixerChannel.VisualatorAudioLeft;
            MainAudioOsciloscope.AudioRight = mApplication.Core.SoundEngine.Mixerboard.MasterMixerChannel.VisualatorAudioRight;
        }

        public void OnFocus()
        {
        }

        public void OnUnfocus()
        {
        }

        private void RaltatoApplication_OnGUIUpdate()
        {
            // This is the position in quarter notes, and the next lines assume four beats per bar.
            // For example, 11.5 gives bars 2 (zero-based), beat 11 % 4 + 1 = 4 and sixteenth 46 %
            // 4 + 1 = 3.
            double ppqTime = mApplication.Core.Time.PpqPosition / mApplication.Core.Time.PpqResolution;

            int bars = (int)(ppqTime / 4);
            int beat = (int)ppqTime % 4 + 1;
            int sixteenth = (int)(ppqTime * 4) % 4 + 1;

            // Bars, beat and sixteenth ride in the hours, minutes and seconds slots. Clock shows
            // only hours:minutes, so 11.5 reads "002:04". The sixteenth still changes the seconds
            // and forces a text rebuild.
            ClockTimer.Time = new System.TimeSpan(bars, beat, sixteenth);
        }

        private void ButtonPlay_Click(object sender, System.EventArgs e)
        {
            mApplication.Core.ZSController.Play();
        }

        private void ButtonStop_Click(object sender, System.EventArgs e)
        {
            mApplication.Core.ZSController.Stop();
        }

        private void ButtonRecord_Click(object sender, System.EventArgs e)
        {
            mApplication.Core.ZSController.Record();
        }

        private void Undo_Click(object sender, System.EventArgs e)
        {
            mApplication.Core.UndoRedo.Undo();
        }

        private void Redo_Click(object sender, System.EventArgs e)
        {
            mApplication.Core.UndoRedo.Redo();
        }

        /// <summary>
        /// Play shows the pause icon while playing. OnPause and OnStop both restore the play icon.
        /// </summary>
        public void OnPlay()
        {
            play.Image = mImagePause;
        }

        public void OnPause()
        {
            play.Image = mImagePlay;
        }

        public void OnStop()
        {
            play.Image = mImagePlay;
        }

        public void OnRecord()
        {
            record.Image = mImageRecord;
        }

        public void OnStopRecord()
        {
            record.Image = mImageRecordOff;
        }

        /// <summary>
        /// Controller values are truncated to int, so a tempo of 120.7 displays as 120.
        /// </summary>
        public void OnTempoChanged(double value)
        {
            tempo.Value = (int)value;
        }

        public void OnGlobalPitchChanged(double value)
        {
            globalPitch.Value = (int)value;
        }

        public void OnLoggedAs(string loggedAs)
        {
        }

        public void OnUserInfo(string info, double alpha)
        {
        }
        #endregion
    }
}
