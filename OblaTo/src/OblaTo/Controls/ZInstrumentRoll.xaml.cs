/*
 * Instrument roll page. It hosts a graphics display from the SharpDepend display manager, sends
 * mouse hover and leave over it to the core's instrument and event area manager, and passes
 * toolbar actions (tool, snap, clipboard, pattern play, event editing) to the core. Initialize
 * must run after construction: it builds the tool list, adds "All", and then registers this
 * control as the host's instrument roll interface. After that, the core calls back to fill and
 * update the snap, track and pattern lists and the button states. Track and pattern positions are
 * set from the end of their lists.
 */
using Microsoft.Win32;
using SharpDepend;
using static SharpDepend.Manager;
using SoundEngine3.SequenceContent;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using ValraVo;
using ValraVo.ApplicationInterface;
using ValraVo.Sequencer;
using ValraVo.TrackArea;
using ValraVo.TrackArea.Events;
using Track = SoundEngine3.SequenceContent.Track;

namespace OblaTo.Controls
{
    /// <summary>
    /// Interaction logic for ZInstrumentRoll.xaml
    /// </summary>
    public partial class ZInstrumentRoll : UserControl, IInstrumentRollInterface
    {
        /// <summary>
        /// Assigned only in Initialize. Every handler that uses it assumes Initialize has run,
        /// including the mouse handlers wired in the constructor.
        /// </summary>
        IValraVoApplication mApplication;
        /// <summary>
        /// Holds Pointer, Pen and Erase only. QuickRecord is not in this list, so Tool_MouseDown
        /// never unchecks it.
        /// </summary>
        List<ToggleButton> mToolButtons;
        BitmapImage mImagePlay;
        BitmapImage mImagePause;
        List<ZTrack> mTracks = new List<ZTrack>();

        public string Image
        {
            get
            {
                return "Images/Icons/menu_instrumentarea.png";
            }
        }

        public ZInstrumentRoll()
        {
            InitializeComponent();
            this.Name = "InstrumentRoll";
            // The display is cast through object to UIElement here and below, so the manager must
            // return a WPF element or these casts throw.
            CurrentGraphicsHost = GraphicsDisplayManager.CreateGraphicsDisplay();
            GraphicsDisplayManager.AddMultitouch(CurrentGraphicsHost);
            RendererPlaceholder.Children.Add((UIElement)(object)CurrentGraphicsHost);

            UIElement graphicsElement = (UIElement)(object)CurrentGraphicsHost;
            // RenderTarget_MouseMove is attached to MouseEnter, so the hover position is sent when
            // the pointer enters the display.
            graphicsElement.MouseEnter += new System.Windows.Input.MouseEventHandler(RenderTarget_MouseMove);
            graphicsElement.MouseLeave += new System.Windows.Input.MouseEventHandler(RendererPlaceholder_MouseLeave);

            // Play and pause icons are loaded once from application resources.
            // OnPermanentPatternPlay swaps them on the Play image.
            mImagePause = new BitmapImage();
            mImagePause.BeginInit();
            mImagePause.UriSource = new Uri("pack://application:,,,/Images/Icons/musicmenu_pause.png");
            mImagePause.EndInit();
            mImagePlay = new BitmapImage();
            mImagePlay.BeginInit();
            mImagePlay.UriSource = new Uri("pack://application:,,,/Images/Icons/musicmenu_play.png");
            mImagePlay.EndInit();
        }

        public void Initialize(IValraVoApplication application)
        {
            mApplication = application;
            mToolButtons = new List<ToggleButton>();
            mToolButtons.Add(Pointer);
            mToolButtons.Add(Pen);
            mToolButtons.Add(Erase);
            SnapVariable.SelectionChanged += new SelectionChangedEventHandler(SnapVariable_SelectionChanged);
            RendererPlaceholder.SizeChanged += new SizeChangedEventHandler(RendererPlaceholder_SizeChanged);
            // After this registration the core can call back into this control, so every list must
            // already be ready for callbacks.
            // Slot 0 is always "All". OnAddTrack inserts at index 1, which would fail on an empty
            // list, so this must come before any track is added.
            SequenceList.Items.Add("All");
            mApplication.Core.ZSController.HostApplication.InstrumentRollInterface = this;
        }

        public void OnBeatSnapAdded(Snap snap)
        {
            SnapVariable.Items.Add(snap);
        }

        public void OnBeatSnapSelected(Snap snap)
        {
            SnapVariable.SelectedItem = snap;
        }

        public IGraphicsDisplay CurrentGraphicsHost
        {
            get;
            private set;
        }

        public void OnFocus()
        {
        }

        public void OnUnfocus()
        {
        }

        void RendererPlaceholder_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

        void SnapVariable_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The snap items are the Snap objects added by OnBeatSnapAdded, so the selection casts
            // back to Snap.
            mApplication.Core.InstrumentAndEventAreaManagerWrapper.CurrentSnap = (Snap)SnapVariable.SelectedItem;
        }

        #region - Mouse Listener - 

        private static System.Windows.Point GetMousePositionWindowsForms()
        {
            // Reads the cursor from Windows Forms in screen pixels, independent of the WPF event
            // arguments.
            var point = System.Windows.Forms.Control.MousePosition;
            return new System.Windows.Point(point.X, point.Y);
        }

        private void RenderTarget_MouseMove(object sender, MouseEventArgs e)
        {
            var dpiScale = mApplication.GetDPIScale();
            var glControlPos = this.RendererPlaceholder.PointToScreen(new Point());
            var p = ZInstrumentRoll.GetMousePositionWindowsForms();
            // Makes the point relative to the placeholder's top-left corner, then divides by the
            // DPI scale. For example, a cursor at (500,300), a placeholder at (100,100) and a
            // scale of 1.25 give (320,160).
            p.X -= glControlPos.X;
            p.Y -= glControlPos.Y;
            p.X /= dpiScale;
            p.Y /= dpiScale;
            mApplication.Core.InstrumentAndEventAreaManagerWrapper.MouseHover(p.X, p.Y);
        }

        private void RendererPlaceholder_MouseLeave(object sender, MouseEventArgs e)
        {
            mApplication.Core.InstrumentAndEventAreaManagerWrapper.MouseLeave();
        }
        #endregion

        private void Tool_MouseDown(object sender, RoutedEventArgs e)
        {
            // Acts as a radio group over the listed buttons: every listed button other than the
            // sender is unchecked.
            foreach (ToggleButton button in mToolButtons)
                if (sender != button)
                    button.IsChecked = false;
            // The first checked button in the order Pointer, Pen, Erase, QuickRecord picks the
            // tool, and Pointer maps to Pan. QuickRecord only wins when none of the other three is
            // checked. With no button checked the tool is None.
            if (Pointer.IsChecked ?? false)
                mApplication.Core.InstrumentAndEventAreaManagerWrapper.Tool = ToolButton.Pan;
            else
                if (Pen.IsChecked ?? false)
                    mApplication.Core.InstrumentAndEventAreaManagerWrapper.Tool = ToolButton.Pen;
                else
                    if (Erase.IsChecked ?? false)
                        mApplication.Core.InstrumentAndEventAreaManagerWrapper.Tool = ToolButton.Erase;
                    else
                        if (QuickRecord.IsChecked ?? false)
                            mApplication.Core.InstrumentAndEventAreaManagerWrapper.Tool = ToolButton.QuickRecord;
                        else
                            mApplication.Core.InstrumentAndEventAreaManagerWrapper.Tool = ToolButton.None;
        }

        public void HighlightTracksWithMatchedSequences(IEnumerable<Sequence> sequences)
        {
            foreach (var item in this.SequenceList.Items)
            {
                // Only ComboBoxItem entries with a ZTrack in Tag are coloured. The "All" string
                // and the Track objects inserted by OnAddTrack are passed over.
                if (item is ComboBoxItem)
                {
                    ComboBoxItem comboItem = (ComboBoxItem)item;
                    // Each entry is reset to black first, then turned green if any given sequence
                    // refers to its track.
                    comboItem.Background = System.Windows.Media.Brushes.Black;
                    foreach (Sequence sequence in sequences)
                    {
                        ZTrack track = (ZTrack)comboItem.Tag;
                        if (sequence.ReferencedToTrack == track.Track)
                        {
                            comboItem.Background = System.Windows.Media.Brushes.Green;
                            break;
                        }
                    }
                }
            }
        }

        private void SequenceList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Index -1 means nothing is selected and is ignored. Index 0 is "All", which clears
            // UseTrack.
            if (SequenceList.SelectedIndex >= 0)
            {
                if (SequenceList.SelectedIndex == 0)
                {
                    mApplication.Core.InstrumentAndEventAreaManagerWrapper.UseTrack = null;
                    return;
                }

                // Every entry after "All" is a Track inserted by OnAddTrack, so the cast holds for
                // them.
                Track track2 = (Track)SequenceList.SelectedItem;
                mApplication.Core.InstrumentAndEventAreaManagerWrapper.UseTrack = track2;
            }
        }

        public void OnMouseCursorChange(MouseCursor cursor)
        {
            // Cursor kinds not listed here leave the current cursor as it is.
            switch (cursor)
            {
                case MouseCursor.Normal:
                    this.Cursor = Cursors.Arrow;
                    break;
                case MouseCursor.ArrowLeftRight:
                    this.Cursor = Cursors.SizeWE;
                    break;
                case MouseCursor.ArrowAll:
                    this.Cursor = Cursors.SizeAll;
                    break;
                case MouseCursor.Stop:
                    this.Cursor = Cursors.No;
                    break;
            }
        }

        public void SelectTrack(Track track)
        {
            // Tracks are matched by reference. A track that is not in the list leaves the
            // selection unchanged.
            if (this.SequenceList.Items.Count > 0)
            {
                for (int i = 1; i < this.SequenceList.Items.Count; i++)
                {
                    if (this.SequenceList.Items[i] == track)
                    {
                        // Starts at one because slot 0 holds "All".
                        this.SequenceList.SelectedIndex = i;
                        break;
                    }
                }
            }
        }

        public void OnAddPattern(Pattern pattern)
        {
            PatternList.Items.Add(pattern);
        }

        public void OnRemovePattern(Pattern pattern)
        {
            PatternList.Items.Remove(pattern);
        }

        public void OnPatternSelected(Pattern pattern)
        {
            PatternList.SelectedItem = pattern;
        }

        public void OnPatternUpdated(Pattern pattern)
        {
            // Removing and reinserting at the same index makes the list show the pattern's updated
            // text. The selected index is saved first and restored after, so removing a selected
            // pattern does not lose the selection. The pattern must already be in the list, or the
            // insert at index -1 throws.
            int selectedIndex = PatternList.SelectedIndex;
            int planedIndex = PatternList.Items.IndexOf(pattern);
            PatternList.Items.Remove(pattern);
            PatternList.Items.Insert(planedIndex, pattern);
            PatternList.SelectedIndex = selectedIndex;
        }

        public void OnPatternIndexChanged(Pattern pattern, int newIndex)
        {
            PatternList.Items.Remove(pattern);
            // The index counts from the end of the list. For example, with 4 patterns left after
            // the removal, newIndex 1 goes to slot 3 and newIndex 4 goes to slot 0.
            PatternList.Items.Insert(PatternList.Items.Count - newIndex, pattern);
        }

        private void PatternList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // -1 means nothing is selected, and the controller's pattern is then left as it is.
            if (PatternList.SelectedIndex != -1)
            {
                mApplication.Core.ZSController.SelectedPattern = ((Pattern)PatternList.SelectedItem);
            }
        }

        private void FillScreen_Click(object sender, RoutedEventArgs e)
        {
            mApplication.Core.InstrumentAndEventAreaManagerWrapper.AnimateCameraToFillAllObjects();
        }

        public void OnAddTrack(Track instrument)
        {
            // Inserting at 1 keeps "All" at slot 0 and puts the newest track first after it, which
            // is why Initialize adds "All" before registering.
            this.SequenceList.Items.Insert(1, instrument);
        }

        public void OnRemoveTrack(Track instrument)
        {
            this.SequenceList.Items.Remove(instrument);
        }

        public void OnSelectTrack(Track instrument)
        {
            this.SequenceList.SelectedItem = instrument;
        }

        public void OnTrackIndexChanged(Track instrument, int newIndex)
        {
            this.SequenceList.Items.Remove(instrument);
            // Same reversed order as patterns, shifted one place for "All". For example, with 3
            // items left, newIndex 0 goes to slot 3 (the end) and newIndex 2 goes to slot 1.
            this.SequenceList.Items.Insert(this.SequenceList.Items.Count - newIndex, instrument);
        }

        public void OnPermanentPatternStop()
        {
        }

        private void Cut_Click(object sender, RoutedEventArgs e)
        {
            mApplication.Core.ZSController.CutSelectedNotes();
        }

        private void Copy_Click(object sender, RoutedEventArgs e)
        {
            mApplication.Core.ZSController.CopySelectedNotes();
        }

        private void Paste_Click(object sender, RoutedEventArgs e)
        {
            mApplication.Core.ZSController.PasteSelectedNotes();
        }

        private void Play_Click(object sender, RoutedEventArgs e)
        {
            mApplication.Core.ZSController.PermanentPlaySelectedPattern();
        }

        private void Stop_Click(object sender, RoutedEventArgs e)
        {
            mApplication.Core.ZSController.PermanentStopSelectedPattern();
        }

        public void OnPermanentPatternPlay(PermanentPatternStatus playing)
        {
            switch (playing)
            {
                // Any status other than Playing shows the play icon.
                default:
                case PermanentPatternStatus.Idle:
                case PermanentPatternStatus.Stopped:
                    Play.Source = mImagePlay;
                    break;
                case PermanentPatternStatus.Playing:
                    Play.Source = mImagePause;
                    break;
            }
        }

        private void EditEvents_Click(object sender, RoutedEventArgs e)
        {
            // A null IsChecked counts as unchecked.
            mApplication.Core.EditEventParameterEdit((sender as ToggleButton).IsChecked ?? false);
        }

        public void OnEventAreaVisible(bool visible)
        {
            // The toggle is changed only when the core's state differs. Click is detached during
            // the change, so this update does not call EditEventParameterEdit.
            if (EditEventsButton.IsChecked != visible)
            {
                EditEventsButton.Click -= new RoutedEventHandler(EditEvents_Click);
                EditEventsButton.IsChecked = visible;
                EditEventsButton.Click += new RoutedEventHandler(EditEvents_Click);
            }
        }

        public void OnQuickRecordButtonStateChanged(QickRecordButtonState state)
        {
            // States not listed here leave the button as it is.
            switch (state)
            {
                case QickRecordButtonState.Recording:
                    QuickRecord.IsEnabled = true;
                    QuickRecord.IsChecked = true;
                    break;
                case QickRecordButtonState.Standby:
                    QuickRecord.IsEnabled = true;
                    QuickRecord.IsChecked = false;
                    break;
                case QickRecordButtonState.DisabledAndStandby:
                    QuickRecord.IsEnabled = false;
                    QuickRecord.IsChecked = false;
                    break;
            }
        }

        private void AutoSnapToGrid_Click(object sender, RoutedEventArgs e)
        {
            // The grid snap follows the toggle directly, and a null IsChecked counts as off.
            mApplication.Core.InstrumentAndEventAreaManagerWrapper.InstrumentAreaManager.AutoSnapToGrid = (sender as ToggleButton).IsChecked ?? false;
        }

        public void OnAutoSnapToGridChanged(bool isChecked)
        {
        }
    }
}
