/*
 * Edits the name and colour of one sequencer track inside a grid that switches layout by aspect
 * ratio. Initialize must run first: it stores the application and window, builds the name entry
 * and colour picker, and hooks the window's closing event. OnShown then receives the track, fills
 * in its name and current colour, and enables the picker. Each name or colour edit goes straight
 * to ZSController, and closing the window disables the picker again.
 */
using SharpDepend.Datatypes;
using System;
using Xamarin.Forms;
using RaltaTo.Classes;
using RaltaTo.Classes.Primitives;
using RaltaTo.Core;
using ValraVo;
using ValraVo.VisualComponents;
using ValraVo.WindowsManager;
using ValraVo.WindowsManager.Windows;

namespace RaltaTo.Windows
{
    class ZTrackEditMeta : Grid, IWindowTrackEditMeta
    {
        public string Title
        {
            get { return "Instrument edit meta"; }
        }

        IValraVoApplication mApplication;
        IWindowBase mWindow;
        StackLayout mLeftOrTop = new StackLayout();
        internal ColorPickerComponent TrackColor = new ColorPickerComponent();
        internal ZEntry TrackName = new ZEntry();
        /// <summary>
        /// Set only in OnShown, from the parameter passed there.
        /// </summary>
        SoundEngine3.SequenceContent.Track mTrack;
        /// <summary>
        /// Saved in Initialize so the name entry can return to its normal colour after a failed
        /// rename has turned it red.
        /// </summary>
        Xamarin.Forms.Color mOriginalTextColor;
        StackLayout mRightOrBottom;

        /// <summary>
        /// The track that is being edited.
        /// </summary>
        public SoundEngine3.SequenceContent.Track Track
        {
            get { return mTrack; }
        }

        public void Initialize(IValraVoApplication application, IWindowBase window)
        {
            this.mApplication = application;
            mWindow = window;
            mWindow.OnClosing += MWindow_OnClosing;
            //////////////////////////////
            // Layout
            //////////////////////////////

            Children.Add(mLeftOrTop);

            // Track name
            TrackName.TextChanged += PatternName_TextChanged;
            TrackName.SetXHeight(60);
            mOriginalTextColor = TrackName.TextColor;
            mLeftOrTop.Children.Add(TrackName);

            // Track color
            TrackColor.ColorChanged += PatternColor_OnColorChanged;
            mLeftOrTop.Children.Add((View)TrackColor.Display);

            // Right/Bottom
            mRightOrBottom = new StackLayout();
            mRightOrBottom.Orientation = StackOrientation.Vertical;
            Children.Add(mRightOrBottom);
        }

        #region Layouting
        protected override void OnSizeAllocated(double width, double height)
        {
            // Zero sizes are ignored, and the layout is rebuilt only when the size changes. For
            // example, two allocations of 800x600 in a row rebuild the layout once.
            if (width > 0 && height > 0)
            {
                if (mLastWidth != width || mLastHeight != height)
                {
                    mLastWidth = width;
                    mLastHeight = height;
                    this.SetLayout(width, height);
                }
            }
            base.OnSizeAllocated(width, height);
        }

        /// <summary>
        /// Wider than tall puts the two stacks side by side at 30:70; otherwise they are stacked at
        /// 30:70. Both axes are cleared on every call before the definitions are added.
        /// </summary>
        void SetLayout(double widthConstraint, double heightConstraint)
        {
            // Equal sides count as portrait. A 500x500 area therefore places the right stack below
            // the left one.
            if (widthConstraint > heightConstraint)
            {
                ColumnDefinitions.Clear();
                ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(30, GridUnitType.Star) });
                ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(70, GridUnitType.Star) });
                // Clearing the rows left over from a portrait layout lets the single implicit row
                // span the full height.
                RowDefinitions.Clear();

                Grid.SetRow(mLeftOrTop, 0);
                Grid.SetColumn(mLeftOrTop, 0);

                Grid.SetRow(mRightOrBottom, 0);
                Grid.SetColumn(mRightOrBottom, 1);
            }
            else
            {
                RowDefinitions.Clear();
                RowDefinitions.Add(new RowDefinition() { Height = new GridLength(30, GridUnitType.Star) });
                RowDefinitions.Add(new RowDefinition() { Height = new GridLength(70, GridUnitType.Star) });
                ColumnDefinitions.Clear();

                Grid.SetRow(mLeftOrTop, 0);
                Grid.SetColumn(mLeftOrTop, 0);

                Grid.SetRow(mRightOrBottom, 1);
                Grid.SetColumn(mRightOrBottom, 0);
            }
        }
        #endregion

        #region Events

        void PatternColor_OnColorChanged(SharpDepend.Datatypes.Color newColor)
        {
            mApplication.Core.ZSController.ChangeTrackColor(mTrack, newColor);
        }

        private void PatternName_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Any exception from ChangeTrackName turns the text red instead of propagating. The
            // next successful call restores the colour saved in Initialize.
            if (mApplication != null)
            {
                try
                {
                    mApplication.Core.ZSController.ChangeTrackName(mTrack, e.NewTextValue);
                    TrackName.TextColor = mOriginalTextColor;
                }
                catch (Exception)
                {
                    TrackName.TextColor = Xamarin.Forms.Color.Red;
                }
            }
        }
        #endregion

        /// <summary>
        /// Sets the picker's colour from outside; this method itself does not call the controller.
        /// </summary>
        public void OnColorChanged(SharpDepend.Datatypes.Color color)
        {
            TrackColor.CurrentColor = color;
        }

        /// <summary>
        /// Last size passed to SetLayout. Both start at 0, so the first positive size always
        /// triggers a layout.
        /// </summary>
        double mLastWidth, mLastHeight;

        public void OnShown(object parameter)
        {
            // Track name
            mTrack = (SoundEngine3.SequenceContent.Track)parameter;
            TrackName.Text = mTrack.Name;

            // Current color
            TrackColor.Enabled = true;
            SharpDepend.Datatypes.Color winColor = new SharpDepend.Datatypes.Color(mTrack.Color);
            TrackColor.CurrentColor = winColor;
        }

        private void MWindow_OnClosing()
        {
            TrackColor.Enabled = false;
        }
    }
}
