/*
 * Displays a TimeSpan in a label as three-digit hours, a colon and two-digit minutes, rebuilding
 * the text only when the total seconds change. The font size is re-matched to the label on every
 * resize.
 */
using RaltaTo.Classes;
using System;
using System.Text;
using Xamarin.Forms;
using SharpDepend;

namespace RaltaTo.Controls.Sub
{
    public class Clock : Label
    {
        public Clock()
        {
            BackgroundColor = PredefinedColors.ClockBackground;
            TextColor = GlobalColors.DigitalDisplayTextColor;
            SizeChanged += MLabel_SizeChanged;
            // This Black background replaces the predefined clock color set above.
            BackgroundColor = Color.Black;
        }

        private void MLabel_SizeChanged(object sender, EventArgs e)
        {
            FontSize = XamarinFormsHelper.FontSizeMatchedFromView(this);
        }

        private StringBuilder mSB = new StringBuilder();
        private TimeSpan mTime;
        private TimeSpan mLastTime;
        public TimeSpan Time
        {
            get
            {
                return mTime;
            }
            set
            {
                mTime = value;

                // mLastTime starts at zero, so setting TimeSpan.Zero first leaves Text untouched.
                // Repeated values skip the rebuild.
                if (mLastTime.TotalSeconds != value.TotalSeconds)
                {
                    // Digits are taken one by one, so 125 h 7 min gives "125:07". For 1234 hours
                    // only the last three digits appear, giving "234".
                    int hours = (int)mTime.TotalHours;
                    mSB.Clear();
                    mSB.Append(hours / 100 % 10);
                    mSB.Append(hours / 10 % 10);
                    mSB.Append(hours % 10);
                    mSB.Append(':');
                    mSB.Append(mTime.Minutes / 10 % 10);
                    mSB.Append(mTime.Minutes % 10);

                    Text = mSB.ToString();
                    mLastTime = value;
                }
            }
        }
    }
}
