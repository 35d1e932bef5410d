/*
 * Builds a grid row for one track and passes its button clicks to the application's controller
 * with the track given at construction. Its mixer channel spinbox shows a 1-based number, and each
 * change is turned into a 0-based index for the controller. The constructor must run
 * InitializeComponent first, because the label text, the spinbox subscription and the range
 * calculation all use controls created there. The spinbox range is then kept in step with the
 * mixerboard through its add and remove events. Update and MidiSignaled work as in the pattern
 * row.
 */
using Xamarin.Forms;
using RaltaTo.Classes.Primitives;
using RaltaTo.Classes;
using SoundEngine3.SequenceContent;
using ValraVo;
using SoundEngine3.AudioContent;
using SharpDepend;
using SharpDepend.Datatypes;
using SharpDepend.Classes;

namespace RaltaTo.Controls.Sub
{
    /// <summary>
    /// Row for one track. Columns 0 to 7 hold the name, the activity light, the arrows, the show,
    /// edit, new and delete buttons, and the mixer channel spinbox. Column order follows the order
    /// of the column++ calls.
    /// </summary>
    internal class ZTrack : ExtendedGridRow
    {
        /// <summary>
        /// Set once in the constructor. All handlers, and the channel count, are read through it.
        /// </summary>
        private IValraVoApplication mApplication;

        public Track Track
        {
            get;
            private set;
        }

        private ZButton ButtonEdit;
        /// <summary>
        /// Shows the 1-based channel number; its range comes from CalculateTotalMixerChannels.
        /// </summary>
        private IntegerSpinbox MixerChannelEditor;
        private ZButton ButtonRemove;
        private ZButton ButtonShowTrack;
        private ZButton ButtonEditTrack;
        private ZButton ButtonNewTrack;
        /// <summary>
        /// The activity light in the narrow 10-unit column, repainted by MidiSignaled.
        /// </summary>
        private IGraphicsDisplay signaledColor;

        public ZTrack(IValraVoApplication application, Track track)
        {
            this.mApplication = application;
            Track = track;


            // Creates ButtonEdit and MixerChannelEditor. The next three steps read these fields
            // and would fail on null if this call were moved after them.
            InitializeComponent();
            ButtonEdit.Text = track.Name;

            MixerChannelEditor.OnValueChanged += MixerChannelEditor_OnMixerChannelIndexChanged;

            // These subscriptions keep the spinbox range in step with the channel count. They are
            // never removed, so the mixerboard keeps a reference to this row.
            application.Core.SoundEngine.Mixerboard.OnAddedMixerChannel += this.Mixerboard_OnAddedOrRemovedMixerChannel;
            application.Core.SoundEngine.Mixerboard.OnRemovedMixerChannel += this.Mixerboard_OnAddedOrRemovedMixerChannel;

            // Sets the spinbox range once at construction time, before any add or remove events
            // arrive.
            CalculateTotalMixerChannels();
        }

        /// <summary>
        /// The column counter goes up after each placement, so the signal display gets column 1
        /// before it is added and the rest are set after adding. That gives eight columns: star,
        /// 10, five of 50, and 110 for the spinbox. The row height is set to 80 scaled units.
        /// </summary>
        private void InitializeComponent()
        {
            ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            ColumnDefinitions.Add(new ColumnDefinition() { Width = XExt.XSize(10) });
            ColumnDefinitions.Add(new ColumnDefinition() { Width = XExt.XSize(50) });
            ColumnDefinitions.Add(new ColumnDefinition() { Width = XExt.XSize(50) });
            ColumnDefinitions.Add(new ColumnDefinition() { Width = XExt.XSize(50) });
            ColumnDefinitions.Add(new ColumnDefinition() { Width = XExt.XSize(50) });
            ColumnDefinitions.Add(new ColumnDefinition() { Width = XExt.XSize(50) });
            ColumnDefinitions.Add(new ColumnDefinition() { Width = XExt.XSize(110) });

            int column = 0;


            #region Label
            ButtonEdit = new ZButton();
            ButtonEdit.Clicked += this.ButtonEdit_Clicked;
            Children.Add(ButtonEdit);
            Children[Children.Count - 1].SetValue(Grid.ColumnProperty, column++);

            AddButtonToAutoColoring(ButtonEdit);
            #endregion

            #region TrackSignaled

            signaledColor = SharpDepend.Manager.GraphicsDisplayManager.CreateGraphicsDisplay(
                SharpDepend.Classes.GraphicsDisplayHelper.CreateGraphic(SharpDepend.Manager.GraphicsDisplayManager,"Software"));
            ((View)signaledColor).SetValue(Grid.ColumnProperty, column++);
            Children.Add((View)signaledColor);

            #endregion

            #region Up/Down
            Grid upDown = new Grid();

            upDown.RowDefinitions.Add(new RowDefinition());
            upDown.RowDefinitions.Add(new RowDefinition());

            ZButton buttonEnabled = new ZButton()
            {
                Image = XamarinFormsHelper.ResourceImage("Images/Icons/arrow_up.png"),
                Padding = 1
            };
            buttonEnabled.Clicked += this.Up_Clicked;
            upDown.Children.Add(buttonEnabled);

            AddButtonToAutoColoring(buttonEnabled);

            ZButton buttonRemove = new ZButton()
            {
                Image = XamarinFormsHelper.ResourceImage("Images/Icons/arrow_down.png"),
                Padding = 1
            };
            buttonRemove.Clicked += this.Down_Clicked;
            buttonRemove.SetValue(Grid.RowProperty, 1);
            upDown.Children.Add(buttonRemove);
            AddButtonToAutoColoring(buttonRemove);

            Children.Add(upDown);
            Children[Children.Count - 1].SetValue(Grid.ColumnProperty, column++);

            #endregion

            #region OnOff / Edit
            ButtonShowTrack = new ZButton();
            ButtonShowTrack.Clicked += this.ButtonEditPattern_Clicked;
            ButtonShowTrack.Image = XamarinFormsHelper.ResourceImage("Images/Icons/mixerchannel_edit.png");
            this.Children.Add(ButtonShowTrack);
            Children[Children.Count - 1].SetValue(Grid.ColumnProperty, column++);
            AddButtonToAutoColoring(ButtonShowTrack);
            #endregion

            #region Edit
            ButtonEditTrack = new ZButton();
            ButtonEditTrack.Clicked += this.ButtonEditTrack_Clicked;
            ButtonEditTrack.Image = XamarinFormsHelper.ResourceImage("Images/Icons/tools.png");
            this.Children.Add(ButtonEditTrack);
            Children[Children.Count - 1].SetValue(Grid.ColumnProperty, column++);
            AddButtonToAutoColoring(ButtonEditTrack);
            #endregion

            #region NewTrack
            ButtonNewTrack = new ZButton();
            ButtonNewTrack.Clicked += this.ButtonNewTrack_Clicked;
            ButtonNewTrack.Image = XamarinFormsHelper.ResourceImage("Images/Icons/icon_new.png");
            this.Children.Add(ButtonNewTrack);
            Children[Children.Count - 1].SetValue(Grid.ColumnProperty, column++);
            AddButtonToAutoColoring(ButtonNewTrack);
            #endregion


            #region Remove
            ButtonRemove = new ZButton();
            ButtonRemove.Clicked += this.ButtonRemove_Clicked;
            ButtonRemove.BackgroundColor = GlobalColors.RedButtonColor;
            ButtonRemove.Image = XamarinFormsHelper.ResourceImage("Images/Icons/delete.png");
            this.Children.Add(ButtonRemove);
            Children[Children.Count - 1].SetValue(Grid.ColumnProperty, column++);
            #endregion

            MixerChannelEditor = new IntegerSpinbox(); 

            MixerChannelEditor.SetValue(Grid.ColumnProperty, column++);
            Children.Add(MixerChannelEditor);


            this.HeightRequest = XExt.XSize(80);
        }


        /// <summary>
        /// No button is wired to this handler in the code shown.
        /// </summary>
        private void ButtonEnabled_Clicked(object sender, System.EventArgs e)
        {
            // Flips Track.Enable on each call.
            Track.Enable = !Track.Enable;
        }

        private void ButtonEditTrack_Clicked(object sender, System.EventArgs e)
        {
            // Opens the track's settings window through the controller.
            mApplication.Core.ZSController.ShowTrackEditMetaWindow(Track);
        }

        private void ButtonNewTrack_Clicked(object sender, System.EventArgs e)
        {
            // Passes this track to the controller's add-synthesizer window.
            mApplication.Core.ZSController.ShowAddSyntheziser(Track);
        }

        /// <summary>
        /// This button shows and selects the track, despite the handler's name.
        /// </summary>
        private void ButtonEditPattern_Clicked(object sender, System.EventArgs e)
        {
            mApplication.Core.ZSController.ShowAndSelectTrack(Track);
        }

        private void Up_Clicked(object sender, System.EventArgs e)
        {
            mApplication.Core.ZSController.MoveTrackUp(Track);
        }

        /// <summary>
        /// Fills the whole light with the display text colour at alpha level. For example, 0 leaves
        /// it fully transparent.
        /// </summary>
        internal void MidiSignaled(double level)
        {
            signaledColor.GraphicsDevice.BeginRender();
            Xamarin.Forms.Color c = GlobalColors.DigitalDisplayTextColor;

            c = new Xamarin.Forms.Color(c.R, c.G, c.B, level);

            GraphicsDeviceHelper.Draw(signaledColor.GraphicsDevice,
                new Vector4(0, 0, signaledColor.GraphicsDevice.RenderWidth, signaledColor.GraphicsDevice.RenderHeight),
                XamarinFormsHelper.GetColor(c));

            signaledColor.GraphicsDevice.EndRender();
        }

        private void Down_Clicked(object sender, System.EventArgs e)
        {
            mApplication.Core.ZSController.MoveTrackDown(Track);
        }



        private void ButtonEdit_Clicked(object sender, System.EventArgs e)
        {
            
            // Selection is done only by assigning the controller's property.
            mApplication.Core.ZSController.SelectedTrack = Track;
        }

        /// <summary>
        /// The value is passed straight to the spinbox without the +1 shift used in the opposite
        /// direction, so callers must pass the 1-based display value.
        /// </summary>
        internal void OnMixerChannelIndexChanged(int newMixerChannelIndex)
        {
            MixerChannelEditor.Value = newMixerChannelIndex;
        }

        private void ButtonRemove_Clicked(object sender, System.EventArgs e)
        {
            // Unlike the pattern row, the controller gets no extra flag here.
            mApplication.Core.ZSController.RemoveTrack(Track);
        }

        private void Mixerboard_OnAddedOrRemovedMixerChannel(MixerChannel addedChannel)
        {
            // The channel argument is ignored, because the range is rebuilt from the full count on
            // both add and remove.
            CalculateTotalMixerChannels();
        }

        private void CalculateTotalMixerChannels()
        {
            // The spinbox is 1-based and allows one more than the channel count. For example, with
            // 4 channels it allows 1 to 5, which become indices 0 to 4.
            int totalChannels = mApplication.Core.SoundEngine.Mixerboard.MixerChannels.Count + 1;
            // The minimum is fixed at 1, matching the 1-based display.
            MixerChannelEditor.MinimumValue = 1;
            MixerChannelEditor.MaximumValue = totalChannels;
        }

        private void MixerChannelEditor_OnMixerChannelIndexChanged(object sender, int mixerChannelIndex)
        {
            // Converts the 1-based display value to the 0-based index the controller expects. For
            // example, 1 becomes 0.
            mixerChannelIndex--;
            // The controller always receives the shifted value. For example, a display value of 3
            // becomes index 2.
            mApplication.Core.ZSController.SetTrackMixerChannelIndex(Track, mixerChannelIndex);
        }

        internal void Update()
        {
            // Same ordering as the pattern row: the state flags are saved, cleared while the
            // colours are rebuilt, and then restored.
            bool selected = Selected;
            bool highlight = Highlight;
            Selected = false;
            Highlight = false;

            ButtonEdit.Text = Track.Name;
            // The track's stored colour is converted through SharpDepend Color to a Xamarin colour
            // for the button.
            ButtonEdit.ZBackgroundColor = XamarinFormsHelper.GetColor(new SharpDepend.Datatypes.Color(Track.Color));

            // Runs while Selected and Highlight are false, between the save and the restore.
            RefreshAutoColoring();

            Selected = selected;
            Highlight = highlight;
        }
    }
}
