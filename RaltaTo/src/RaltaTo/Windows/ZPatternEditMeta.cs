/*
 * Edits a pattern's name and color and offers a Make preset button, sending each change to the
 * application's ZSController. OnShown binds the Pattern passed as parameter and loads its name and
 * color; OnColorChanged lets outside code update the picker. The name entry and the picker share
 * one stack and the button sits in another. SetLayout puts the stacks side by side in 30/70 star
 * columns when the grid is wider than tall, and otherwise stacks them in 30/70 star rows. Closing
 * the window disables the picker until the next show.
 */
using SharpDepend.Datatypes;
using SoundEngine3.SequenceContent;
using System;
using Xamarin.Forms;
using RaltaTo.Classes;
using RaltaTo.Classes.Primitives;
using ValraVo;
using ValraVo.VisualComponents;
using ValraVo.WindowsManager;
using ValraVo.WindowsManager.Windows;
using Color = SharpDepend.Datatypes.Color;

namespace RaltaTo.Windows
{
    class ZPatternEditMeta : Grid, IWindowPatternEdit
    {
        IValraVoApplication mApplication;
        IWindowBase mWindow;

        /// <summary>
        /// Null until OnShown; handlers that fire earlier pass null to the controller.
        /// </summary>
        Pattern mPattern;

        StackLayout mLeftOrTop = new StackLayout();
        /// <summary>
        /// Entry text color captured in Initialize before any edit, so a valid rename can restore
        /// it after an error turned it red.
        /// </summary>
        Xamarin.Forms.Color mOriginalTextColor;
        StackLayout mRightOrBottom;

        internal ColorPickerComponent PatternColor = new ColorPickerComponent();
        internal ZEntry PatternName = new ZEntry();
        
        public string Title
        {
            get
            {
                return "Pattern edit meta";
            }
        }

        public Pattern Pattern
        {
            get
            {
                return mPattern;
            }
        }

        /// <summary>
        /// Must run before OnShown. No row or column definitions are set here, so both stacks share
        /// cell 0,0 until the first OnSizeAllocated with a positive size calls SetLayout.
        /// </summary>
        public void Initialize(IValraVoApplication application, IWindowBase window)
        {
            mApplication = application;
            mWindow = window;
            mWindow.OnClosing += MWindow_OnClosing;
            
            Children.Add(mLeftOrTop);

            PatternName.TextChanged += PatternName_TextChanged;
            XExt.SetXHeight(PatternName, 60);
            mOriginalTextColor = PatternName.TextColor;
            mLeftOrTop.Children.Add(PatternName);

            PatternColor.ColorChanged += PatternColor_OnColorChanged;
            mLeftOrTop.Children.Add((View)PatternColor.Display);

            mRightOrBottom = new StackLayout();
            mRightOrBottom.Orientation = StackOrientation.Vertical;
            Children.Add(mRightOrBottom);

            ZButton makePreset = new ZButton();
            XExt.SetXHeight(makePreset, 60);
            makePreset.Text = "Make preset";
            makePreset.Clicked += MakePatternPreset_Clicked;
            mRightOrBottom.Children.Add(makePreset);
        }

        double mLastWidth;
        double mLastHeight;

        protected override void OnSizeAllocated(double width, double height)
        {
            // Sizes of zero or less are ignored; any change in either dimension relayouts, e.g.
            // 400x600 then 800x600 switches from stacked to side by side.
            if (width > 0 && height > 0 && (mLastWidth != width || mLastHeight != height))
            {
                mLastWidth = width;
                mLastHeight = height;

                SetLayout(width, height);
            }

            base.OnSizeAllocated(width, height);
        }

        /// <summary>
        /// Each branch clears the axis it does not use. Switching from tall to wide drops the two
        /// rows and leaves one row with two columns.
        /// </summary>
        private void SetLayout(double widthConstraint, double heightConstraint)
        {
            if (widthConstraint > heightConstraint)
            {
                ColumnDefinitions.Clear();

                ColumnDefinitions.Add(new ColumnDefinition()
                {
                    Width = new GridLength(30, GridUnitType.Star)
                });

                ColumnDefinitions.Add(new ColumnDefinition()
                {
                    Width = new GridLength(70, GridUnitType.Star)
                });

                RowDefinitions.Clear();

                SetRow(mLeftOrTop, 0);
                SetColumn(mLeftOrTop, 0);

                SetRow(mRightOrBottom, 0);
                SetColumn(mRightOrBottom, 1);
            }
            else
            {
                RowDefinitions.Clear();

                RowDefinitions.Add(new RowDefinition()
                {
                    Height = new GridLength(30, GridUnitType.Star)
                });

                RowDefinitions.Add(new RowDefinition()
                {
                    Height = new GridLength(70, GridUnitType.Star)
                });

                ColumnDefinitions.Clear();

                SetRow(mLeftOrTop, 0);
                SetColumn(mLeftOrTop, 0);

                SetRow(mRightOrBottom, 1);
                SetColumn(mRightOrBottom, 0);
            }
        }

        /// <summary>
        /// Uses the pattern bound in OnShown.
        /// </summary>
        private void MakePatternPreset_Clicked(object sender, EventArgs e)
        {
            mApplication.Core.ZSController.AddToPreset(mPattern);
        }

        void PatternColor_OnColorChanged(Color newColor)
        {
            mApplication.Core.ZSController.ChangePatternColor(mPattern, newColor);
        }

        public void OnColorChanged(Color color)
        {
            PatternColor.CurrentColor = color;
        }

        /// <summary>
        /// Each text change is sent as a rename. On an exception the text turns red, and the next
        /// accepted value restores the original color.
        /// </summary>
        void PatternName_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (mApplication != null)
            {
                try
                {
                    mApplication.Core.ZSController.ChangePatternName(mPattern, e.NewTextValue);
                    PatternName.TextColor = mOriginalTextColor;
                }
                catch (Exception)
                {
                    PatternName.TextColor = Xamarin.Forms.Color.Red;
                }
            }
        }

        /// <summary>
        /// parameter must be a Pattern, or the cast throws. Setting Text raises TextChanged when it
        /// differs, which sends the name back as a rename. The picker is re-enabled because closing
        /// disables it.
        /// </summary>
        public void OnShown(object parameter)
        {
            mPattern = (Pattern)parameter;
            
            PatternName.Text = mPattern.Name;

            PatternColor.Enabled = true;
            Color currentTrackColor = new Color(mPattern.Color);
            PatternColor.CurrentColor = currentTrackColor;
        }

        void MWindow_OnClosing()
        {
            PatternColor.Enabled = false;
        }
    }
}
