/*
 * Shows one pattern as a selectable button in the pattern list, and passes hover, click, remove,
 * edit, preset and drag gestures to the application's ZSController. The parent list sets Highlight
 * and PatternSelected. Both setters go through UpdateBackground, so the panel background shows
 * their combination. MidiLevel tints the MidiColor shape, and UpdateColor repaints the button from
 * the pattern's stored colour. InitializeComponent must run before the original background is
 * captured and the button is wired, because those named parts come from the XAML.
 */
using SoundEngine3.SequenceContent;
using System;
using System.Windows.Input;
using System.Windows;
using System.Windows.Controls;
using ValraVo;
using System.Windows.Media;

namespace PrireNex_3_WindowsDesktop.Controls
{
    public partial class ZPattern
    {
        public Pattern Pattern { get; private set; }

        public bool Highlight {
            get {
                return mHighlight;
            }
            set {
                mHighlight = value;
                UpdateBackground();
            }
        }
        public bool PatternSelected {
            get {
                return mPatternButtonSelected;
            }
            internal set {
                mPatternButtonSelected = value;
                UpdateBackground();
            }
        }
        /// <summary>
        /// Scales each channel of the base audio colour by the level: 0 gives black, 1 gives the
        /// base colour, and 0.5 on a red channel of 200 gives 100. The brush is the one assigned to
        /// MidiColor.Fill in the constructor, so changing its Color repaints the shape without
        /// reassigning Fill.
        /// </summary>
        public double MidiLevel {
            get {
                return mMidiLevel;
            }
            set {
                mMidiLevel = value;

                SharpDepend.Datatypes.Color levelColor = ValraVo.Resources.GlobalColors.BaseAudioColor;
                byte r = (byte)(value * levelColor.R);
                byte g = (byte)(value * levelColor.G);
                byte b = (byte)(value * levelColor.B);

                mMidiColor.Color = Color.FromArgb(255, r, g, b);
            }
        }

        SolidColorBrush mMidiColor = new SolidColorBrush(Colors.Black);

        private IValraVoApplication mApplication;

        private bool mHighlight;
        private Brush mOriginalBackground;
        private Brush mOriginalButtonBackground;
        private bool mPatternButtonSelected;

        private double mMidiLevel;

        public ZPattern(IValraVoApplication application, Pattern pattern)
        {
            this.mApplication = application;
            this.Pattern = pattern;

            this.InitializeComponent();

            // Captured right after InitializeComponent so it holds the XAML-defined background,
            // which UpdateBackground restores when the pattern is neither selected nor
            // highlighted.
            this.mOriginalBackground = this.Background;
            this.mOriginalButtonBackground = this.ButtonSelector.Background;

            this.ButtonSelector.Content = pattern.Name;
            this.ButtonSelector.MouseEnter += ButtonSelector_MouseEnter;
            this.ButtonSelector.MouseLeave += ButtonSelector_MouseLeave;

            MidiColor.Fill = mMidiColor;
        }
        
        /// <summary>
        /// Enter and leave bracket the hover: the controller sees this pattern while the pointer is
        /// over the button and null once it leaves.
        /// </summary>
        private void ButtonSelector_MouseEnter(object sender, MouseEventArgs e)
        {
            mApplication.Core.ZSController.PatternHovered = Pattern;
        }

        private void ButtonSelector_MouseLeave(object sender, MouseEventArgs e)
        {
            mApplication.Core.ZSController.PatternHovered = null;
        }

        private void Button_Select_Click(object sender, RoutedEventArgs e)
        {
            mApplication.Core.ZSController.SelectedPattern = this.Pattern;
        }

        /// <summary>
        /// Press position relative to ButtonSelector; PreviewMouseMove measures the drag distance
        /// from this point.
        /// </summary>
        Point mMouseStartPoint = new Point();
        bool mInMouseMove = false;
        private void ButtonEdit_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Save start point.
            mMouseStartPoint = e.GetPosition(ButtonSelector);
        }
        private void ButtonEdit_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // The flag stops a nested call from starting a second drag while the first DoDragDrop
            // has not yet returned; it is reset whether or not a drag happened.
            if (!mInMouseMove)
            {
                mInMouseMove = true;
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    // Only drag when user moved the mouse by a reasonable amount.
                    Vector diff = e.GetPosition(ButtonSelector) - mMouseStartPoint;

                    // A drag starts only once the pointer has moved more than 10 units on either
                    // axis from the press point. For example, 12 right and 3 down starts a drag,
                    // while 8 and 8 does not, so small movements during a click stay clicks.
                    if (Math.Abs(diff.X) > 10 || Math.Abs(diff.Y) > 10)
                    {
                        // The Pattern object itself is the drag data, so drop targets receive the
                        // pattern rather than this control.
                        DragDrop.DoDragDrop((Button)sender,
                            Pattern,
                            DragDropEffects.All);
                        e.Handled = true;
                    }
                }
                mInMouseMove = false;
            }
        }

        private void Remove_Click(object sender, RoutedEventArgs e)
        {
            mApplication.Core.ZSController.RemovePattern(this.Pattern, false);
        }

        private void PatternEdit_Click(object sender, RoutedEventArgs e)
        {
            mApplication.Core.ZSController.ShowPatternEditMetaWindow(Pattern);
        }

        public event Action<Pattern> OnPatternSelected;

        /// <summary>
        /// Selection wins over a plain highlight. Selected and highlighted gives blue at alpha 230,
        /// selected alone gives the same blue at 200, highlighted alone gives grey at 100, and
        /// neither restores the captured original brush.
        /// </summary>
        private void UpdateBackground()
        {
            if (mPatternButtonSelected && mHighlight)
            {
                this.Background = new SolidColorBrush(Color.FromArgb(230,111, 150, 255));
            }
            else if(mPatternButtonSelected)
            {
                this.Background = new SolidColorBrush(Color.FromArgb(200, 111, 150, 255));
            }
            else if(mHighlight)
            {
                this.Background = new SolidColorBrush(Color.FromArgb(100, 111, 111, 111));
            }
            else
            {
                this.Background = mOriginalBackground;
            }
        }

        /// <summary>
        /// Converts the pattern's stored Color value through the SharpDepend colour type into a WPF
        /// colour, keeping alpha. It paints only the button, not the panel background that
        /// UpdateBackground controls.
        /// </summary>
        internal void UpdateColor()
        {
            var color = new SharpDepend.Datatypes.Color(Pattern.Color);

            Color c = Color.FromArgb(color.A, color.R, color.G, color.B);
            ButtonSelector.Background = new SolidColorBrush(c);
        }

        private void AddAsPreset_Click(object sender, RoutedEventArgs e)
        {
            mApplication.Core.ZSController.AddToPreset(Pattern);
        }
    }
}
