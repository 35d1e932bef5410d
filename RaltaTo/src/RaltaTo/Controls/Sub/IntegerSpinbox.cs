/*
 * An integer up/down control whose two arrow buttons step a stored value and report the result
 * through OnValueChanged. The Value setter stores the number, clamps it into
 * MinimumValue..MaximumValue and writes it to the display label, so the label shows the clamped
 * value after every set. The click handlers step through that setter with ++ or -- and then raise
 * the event with the clamped result. Changing MinimumValue or MaximumValue does not re-clamp the
 * current value; only the next Value set uses the new range.
 */
using RaltaTo.Classes.Primitives;
using RaltaTo.Classes;
using Xamarin.Forms;
using SharpDepend;
using System;

namespace RaltaTo.Controls.Sub
{
    /// <summary>
    /// Integer up/down control, with a display spanning both rows and arrow buttons in a 26-wide
    /// column.
    /// </summary>
    public class IntegerSpinbox : Grid
    {
        /// <summary>
        /// Backing store for Value; it is only assigned through the Value setter.
        /// </summary>
        private int mChanel;

        public int MaximumValue { get; set; }
        public int MinimumValue { get; set; }

        public int Value
        {
            get
            {
                return mChanel;
            }
            set
            {
                // The value is clamped into Minimum..Maximum and then displayed; setting it never
                // raises OnValueChanged.
                mChanel = value;

                // For example, with a range of -12..12, setting 15 stores 12 and setting -20
                // stores -12.
                if (mChanel < MinimumValue)
                {
                    mChanel = MinimumValue;
                }
                else if (mChanel > MaximumValue)
                {
                    mChanel = MaximumValue;
                }

                MixerChannelDisplay.Text = SharpDepend.Utils.Math.ToStringFast(mChanel);
            }
        }

        internal ZButton ButtonUp;
        internal ZButton ButtonDown;
        internal Label MixerChannelDisplay;

        public event EventHandler<int> OnValueChanged;

        public IntegerSpinbox()
        {
            ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            ColumnDefinitions.Add(new ColumnDefinition { Width = 26 });

            RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            ButtonUp = new ZButton();
            ButtonUp.Image = XamarinFormsHelper.ResourceImage("Images/Icons/arrow_up.png");
            ButtonUp.Padding = 1;
            ButtonUp.Clicked += ButtonUp_Click;
            SetRow(ButtonUp, 0);
            SetColumn(ButtonUp, 1);
            Children.Add(ButtonUp);

            ButtonDown = new ZButton();
            ButtonDown.Image = XamarinFormsHelper.ResourceImage("Images/Icons/arrow_down.png");
            ButtonDown.Padding = 1;
            ButtonDown.Clicked += ButtonDown_Click;
            SetRow(ButtonDown, 1);
            SetColumn(ButtonDown, 1);
            Children.Add(ButtonDown);

            MixerChannelDisplay = new Label();
            MixerChannelDisplay.BackgroundColor = GlobalColors.OscilatorBackgroundColor;
            MixerChannelDisplay.Text = "0";
            MixerChannelDisplay.TextColor = GlobalColors.DigitalDisplayTextColor;
            MixerChannelDisplay.WidthRequest = 100;
            MixerChannelDisplay.SizeChanged += MixerChannelDisplay_SizeChanged;
            MixerChannelDisplay.XAlign = TextAlignment.Center;
            SetRow(MixerChannelDisplay, 0);
            SetColumn(MixerChannelDisplay, 0);
            // Spanning both rows makes the display as tall as the two stacked buttons together.
            SetRowSpan(MixerChannelDisplay, 2);
            Children.Add(MixerChannelDisplay);

            // Default range is 0..32767 until the owner sets its own bounds.
            MaximumValue = 0x7fff;
            // Going through the property rather than the field clamps against the new bounds and
            // refreshes the label.
            Value = 0;
        }

        private void MixerChannelDisplay_SizeChanged(object sender, EventArgs e)
        {
            // Refits the digits to the label's new size whenever it is resized.
            MixerChannelDisplay.FontSize = XamarinFormsHelper.FontSizeMatchedFromView(MixerChannelDisplay);
        }

        private void ButtonUp_Click(object sender, EventArgs e)
        {
            // Clicking up at the maximum still raises OnValueChanged with the unchanged, clamped
            // value.
            Value++;

            // A null check is needed because a click can arrive before any subscriber attaches.
            if (OnValueChanged != null)
            {
                OnValueChanged(this, Value);
            }
        }

        private void ButtonDown_Click(object sender, EventArgs e)
        {
            // At the minimum, the event still fires with the unchanged value.
            Value--;

            if (OnValueChanged != null)
            {
                OnValueChanged(this, Value);
            }
        }
    }
}
