/*
 * Shows one track as a row that displays its name, colour, enabled state and a MIDI level swatch,
 * and forwards its buttons to the ZSController. Selection and highlight state set the row
 * background. Dragging the name button starts a drag-and-drop that carries the Track. The
 * constructor subscribes to mixerboard events, so Dispose must be called to detach a removed row
 * from the longer-lived mixerboard. The mixer channel editor shows a 1-based number, and each
 * change is passed to the controller as a 0-based index.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using OblaTo.Controls.Sub;
using ValraVo;
using ValraVo.Resources;
using ValraVo.WindowsManager;
using SoundEngine3.SequenceContent;
using ValraVo.WindowsManager.Windows;

namespace OblaTo.Controls
{
    /// <summary>
    /// Interaction logic for ZTrack.xaml
    /// </summary>
    public partial class ZTrack : UserControl, IDisposable
    {
        private IValraVoApplication mApplication;
        private bool mHighlight;
        /// <summary>
        /// Captured right after InitializeComponent, so it holds the XAML background that is
        /// restored when the row is neither selected nor highlighted.
        /// </summary>
        private Brush mOriginalBackground;
        private bool mInMouseMove;
        /// <summary>
        /// Recorded on mouse down and used as the origin for the drag threshold.
        /// </summary>
        private Point mMouseStartPoint;
        private double mMidiLevel;
        /// <summary>
        /// One brush is kept and only its Color changes, and because MidiColor.Fill points at it,
        /// each MidiLevel update appears without reassigning Fill.
        /// </summary>
        private SolidColorBrush mMidiColor = new SolidColorBrush();
        private bool mSelected;

        public Track Track
        {
            get;
            private set;
        }

        public bool Highlight
        {
            get
            {
                return mHighlight;
            }
            set
            {
                mHighlight = value;
                UpdateColors();
            }
        }

        /// <summary>
        /// Order of precedence: selected and highlighted gives blue at alpha 230, selected alone
        /// gives the same blue at 200, highlighted alone gives grey at 100, and neither restores
        /// the original background.
        /// </summary>
        private void UpdateColors()
        {
            if (mSelected && mHighlight)
            {
                Background = new SolidColorBrush(Color.FromArgb(230, 111, 150, 255));
            }
            else if (mSelected)
            {
                Background = new SolidColorBrush(Color.FromArgb(200, 111, 150, 255));
            }
            else if (mHighlight)
            {
                Background = new SolidColorBrush(Color.FromArgb(100, 111, 111, 111));
            }
            else
            {
                Background = mOriginalBackground;
            }
        }

        public double MidiLevel
        {
            get
            {
                return mMidiLevel;
            }
            set
            {
                mMidiLevel = value;

                // Each channel of the base audio colour is scaled by the level, with alpha fixed
                // at 255. For example, a level of 0.5 with R = 200 gives R = 100, and a level of 0
                // gives black.
                SharpDepend.Datatypes.Color color = GlobalColors.BaseAudioColor;
                byte r = (byte)(value * color.R);
                byte g = (byte)(value * color.G);
                byte b = (byte)(value * color.B);
                mMidiColor.Color = Color.FromArgb(255, r, g, b);
            }
        }

        public bool Selected
        {
            get
            {
                return mSelected;
            }
            internal set
            {
                mSelected = value;
                UpdateColors();
            }
        }

        public ZTrack(IValraVoApplication application, Track track)
        {
            mApplication = application;
            Track = track;
            InitializeComponent();
            mOriginalBackground = Background;
            ButtonEdit.Content = track.Name;
            MixeerChannelEditor.OnValueChanged += MixeerChannelEditor_OnMixerChannelIndexChanged;

            application.Core.SoundEngine.Mixerboard.OnAddedMixerChannel += Mixerboard_OnAddedOrRemovedMixerChannel;
            application.Core.SoundEngine.Mixerboard.OnRemovedMixerChannel += Mixerboard_OnAddedOrRemovedMixerChannel;
            // Sets the editor range once at construction, and the mixerboard handlers keep it
            // current as channels are added or removed.
            CalculateTotalMixerChannels();

            ButtonEdit.MouseEnter += ButtonEdit_MouseEnter;
            ButtonEdit.MouseLeave += ButtonEdit_MouseLeave;

            MidiColor.Fill = mMidiColor;
        }

        private void ButtonEdit_MouseEnter(object sender, MouseEventArgs e)
        {
            // The hovered track goes to the controller while the pointer is over the name button,
            // and leaving clears it to null.
            mApplication.Core.ZSController.TrackHovered = Track;
        }

        private void ButtonEdit_MouseLeave(object sender, MouseEventArgs e)
        {
            mApplication.Core.ZSController.TrackHovered = null;
        }

        public void Dispose()
        {
            MixeerChannelEditor.OnValueChanged -= MixeerChannelEditor_OnMixerChannelIndexChanged;
            mApplication.Core.SoundEngine.Mixerboard.OnAddedMixerChannel -= Mixerboard_OnAddedOrRemovedMixerChannel;
            mApplication.Core.SoundEngine.Mixerboard.OnRemovedMixerChannel -= Mixerboard_OnAddedOrRemovedMixerChannel;
            ButtonEdit.MouseEnter -= ButtonEdit_MouseEnter;
            ButtonEdit.MouseLeave -= ButtonEdit_MouseLeave;
        }

        private void Mixerboard_OnAddedOrRemovedMixerChannel(SoundEngine3.AudioContent.MixerChannel addedChannel)
        {
            CalculateTotalMixerChannels();
        }

        private void CalculateTotalMixerChannels()
        {
            // The editor range is 1 to count + 1. With 3 mixer channels it shows 1–4, which the
            // change handler turns into indices 0–3.
            int totalCount = mApplication.Core.SoundEngine.Mixerboard.MixerChannels.Count + 1;
            MixeerChannelEditor.MinimumValue = 1;
            MixeerChannelEditor.MaximumValue = totalCount;
        }

        private void MixeerChannelEditor_OnMixerChannelIndexChanged(object sender, int mixerChannelIndex)
        {
            // Converts the editor's 1-based value into the 0-based index the controller receives.
            mixerChannelIndex--;
            mApplication.Core.ZSController.SetTrackMixerChannelIndex(Track, mixerChannelIndex);
        }

        private void ButtonEdit_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            mMouseStartPoint = e.GetPosition(ButtonEdit);
        }

        private void ButtonEdit_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // DoDragDrop blocks until the drop ends, and this flag keeps a nested move event from
            // starting a second drag.
            if (mInMouseMove == false)
            {
                mInMouseMove = true;
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    Vector diff = e.GetPosition(ButtonEdit) - mMouseStartPoint;
                    // A drag starts only after moving more than 10 pixels on either axis. A move
                    // of (12, 3) starts one, and a move of (8, 8) does not.
                    if (Math.Abs(diff.X) > 10 || Math.Abs(diff.Y) > 10)
                    {
                        DragDrop.DoDragDrop((Button)sender, Track, DragDropEffects.All);
                        e.Handled = true;
                    }
                }
                mInMouseMove = false;
            }
        }

        /// <summary>
        /// Refreshes the name, colour and enable label from the Track. Nothing in this class
        /// subscribes to track changes, so the owner must call it.
        /// </summary>
        internal void Update()
        {
            ButtonEdit.Content = Track.Name;

            // Track.Color goes through the SharpDepend colour type to get its A, R, G and B bytes
            // for the WPF brush.
            SharpDepend.Datatypes.Color c = new SharpDepend.Datatypes.Color(Track.Color);
            System.Windows.Media.Color colors = System.Windows.Media.Color.FromArgb(c.A, c.R, c.G, c.B);

            ButtonEdit.Background = new SolidColorBrush(colors);

            // "E" marks an enabled track and "D" a disabled one.
            if (Track.Enable)
                ButtonEnable.Content = "E";
            else
                ButtonEnable.Content = "D";
        }

        private void ButtonEdit_Click(object sender, RoutedEventArgs e)
        {
            // Clicking the name button selects the track just as Button_Select_Click does.
            mApplication.Core.ZSController.SelectedTrack = Track;
        }

        private void Remove_Click(object sender, RoutedEventArgs e)
        {
            mApplication.Core.ZSController.RemoveTrack(Track);
        }

        private void Button_New_Click(object sender, RoutedEventArgs e)
        {
            mApplication.Core.ZSController.ShowAddSyntheziser(Track);
        }

        private void Button_Select_Click(object sender, RoutedEventArgs e)
        {
            mApplication.Core.ZSController.SelectedTrack = Track;
        }

        private void Button_Edit_Click(object sender, RoutedEventArgs e)
        {
            mApplication.Core.ZSController.ShowTrackEditMetaWindow(Track);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            mApplication.Core.ZSController.ShowAndSelectTrack(Track);
        }

        private void ButtonEnable_Click(object sender, RoutedEventArgs e)
        {
            // Only the model changes here, and the E/D label follows on the next Update call.
            Track.Enable = !Track.Enable;
        }
    }
}
