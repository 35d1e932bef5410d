// Stand-in for Android.Widget.EditText (Mono.Android): an editable text; setting Text raises TextChanged.
using System;
using Android.Content;
using Android.Text;
using Android.Views;

namespace Android.Widget
{
    /// <summary>
    /// Derives straight from View; Android's EditText derives from TextView.
    /// </summary>
    public class EditText : View
    {
        string mText = string.Empty;

        public EditText(Context context) : base(context)
        {
        }

        public string Text
        {
            get { return mText; }
            set
            {
                var before = mText;
                mText = value ?? string.Empty;
                TextChanged?.Invoke(this, new TextChangedEventArgs(mText, 0, before.Length, mText.Length));
            }
        }

        public event EventHandler<TextChangedEventArgs> TextChanged;
    }
}
