using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace OblaTo.Controls.Sub
{
    /// <summary>
    /// The song position on the toolbar as bar:beat:part. The toolbar hands the three counts in
    /// the hours, minutes and seconds of a TimeSpan (the desktop twin of the mobile Clock).
    /// </summary>
    public class ZBeatTime : UserControl
    {
        private readonly TextBlock mText;
        private readonly StringBuilder mSB = new StringBuilder();
        private TimeSpan mTime;

        public ZBeatTime()
        {
            mText = new TextBlock
            {
                FontFamily = new FontFamily("Consolas"),
                FontSize = 18,
                Foreground = Brushes.LightGreen,
                Background = Brushes.Black,
                Padding = new Thickness(6, 2, 6, 2),
                VerticalAlignment = VerticalAlignment.Center
            };
            Content = mText;
            Time = TimeSpan.Zero;
        }

        /// <summary>
        /// Bars (whole hours, three digits), beats (minutes) and beat parts (seconds); the text
        /// is only rebuilt when the value changes.
        /// </summary>
        public TimeSpan Time
        {
            get { return mTime; }
            set
            {
                if (value == mTime && mSB.Length > 0)
                    return;
                mTime = value;
                mSB.Clear();
                mSB.Append(((int)value.TotalHours).ToString("000"));
                mSB.Append(':');
                mSB.Append(value.Minutes);
                mSB.Append(':');
                mSB.Append(value.Seconds);
                mText.Text = mSB.ToString();
            }
        }
    }
}
