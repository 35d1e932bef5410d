/*
 * An integer spin box that can be stepped with up/down buttons or dragged vertically. The Value
 * setter clamps to MinimumValue..MaximumValue and updates the display text, but it raises no
 * event. Only the button and drag handlers raise OnValueChanged. A shared drag flag lets the click
 * handlers skip their single step when the press turned into a drag.
 */
namespace OblaTo.Controls.Sub
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    /// Interaction logic for IntegerSpinbox.xaml
    /// </summary>
    public partial class IntegerSpinbox : UserControl
    {
        private int mChanel = 0;

        public event EventHandler<int> OnValueChanged;

        /// <summary>
        /// MinimumValue keeps the int default of 0. The constructor sets MaximumValue to 32767.
        /// </summary>
        public int MaximumValue { get; set; }
        public int MinimumValue { get; set; }
        public double DisplayFontSize
        {
            get
            {
                return this.MixerChannelDisplay.FontSize;
            }

            set
            {
                this.MixerChannelDisplay.FontSize = value;
            }
        }
        public int Value
        {
            get
            {
                return this.mChanel;
            }

            set
            {
                // The value is clamped before it is stored. With bounds 0..32767, setting -5
                // stores 0 and 40000 stores 32767.
                this.mChanel = value;
                if (this.mChanel < this.MinimumValue)
                {
                    this.mChanel = this.MinimumValue;
                }
                else if (this.mChanel > this.MaximumValue)
                {
                    this.mChanel = this.MaximumValue;
                }
                this.MixerChannelDisplay.Text = this.mChanel.ToString();
            }
        }

        private bool mMouseMoveingValue = false;
        private Point mMouseStartPosition;
        private int mValueBeforeMouseMove;

        public IntegerSpinbox()
        {
            InitializeComponent();
            // MaximumValue is set before Value because the setter clamps against it. While both
            // bounds are still 0, every value becomes 0.
            this.MaximumValue = 32767;
            this.Value = 0;
        }

        private void ButtonUp_Click(object sender, RoutedEventArgs e)
        {
            if (!this.mMouseMoveingValue)
            {
                // At MaximumValue, the step is clamped away, but OnValueChanged is still raised
                // with the unchanged value.
                this.Value = this.Value + 1;
                if (this.OnValueChanged != null)
                {
                    this.OnValueChanged(this, this.Value);
                }
            }
        }

        private void ButtonDown_Click(object sender, RoutedEventArgs e)
        {
            if (!this.mMouseMoveingValue)
            {
                this.Value = this.Value - 1;
                if (this.OnValueChanged != null)
                {
                    this.OnValueChanged(this, this.Value);
                }
            }
        }

        private void Button_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.mMouseMoveingValue = true;
            // The start point and value are captured relative to this control, and every drag step
            // is measured from them.
            this.mMouseStartPosition = e.GetPosition(this);
            this.mValueBeforeMouseMove = this.Value;
        }

        private void Button_MouseMove(object sender, MouseEventArgs e)
        {
            if (this.mMouseMoveingValue)
            {
                var position = e.GetPosition(this);
                var diff = this.mMouseStartPosition - position;
                // WPF's Y axis grows downward, so diff.Y is positive when moving up. Moving 10 px
                // up from 5 gives 15. Moving 3.6 px down gives 1.4, truncated to 1, and the setter
                // then clamps the result.
                this.Value = (int)(this.mValueBeforeMouseMove + diff.Y);
                if (this.OnValueChanged != null)
                {
                    // The event fires on every mouse move during a drag, even when the value did
                    // not change.
                    this.OnValueChanged(this, this.Value);
                }
            }
        }

        /// <summary>
        /// After a drag the flag is cleared only once Click has run, so Click still sees drag
        /// mode as on and skips its step.
        /// </summary>
        private void Button_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Exact Point equality decides the case. Any sub-pixel movement counts as a drag, so
            // Click skips its step.
            if (e.GetPosition(this) == this.mMouseStartPosition)
            {
                this.mMouseMoveingValue = false;
            }
            else
            {
                this.Dispatcher.BeginInvoke(new Action(() => this.mMouseMoveingValue = false));
            }
        }
    }
}
