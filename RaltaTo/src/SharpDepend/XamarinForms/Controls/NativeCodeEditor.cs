/*
 * Xamarin.Forms view that forwards its Document text to a platform ICodeEditor assigned through
 * NativeControl.
 */
using System;
using Xamarin.Forms;

namespace SharpDepend.XamarinForms.Controls
{
    public class NativeCodeEditor : View
    {
        ICodeEditor mNativeControl;

        public event EventHandler<string> TextChanged;

        public ICodeEditor NativeControl
        {
            get
            {
                return mNativeControl;
            }
            set
            {
                mNativeControl = value;
            }
        }

        /// <summary>
        /// Passes the current Document, read from the native control, as the event argument.
        /// </summary>
        public void RaiseTextChanged()
        {
            TextChanged?.Invoke(this, Document);
        }

        /// <summary>
        /// Both accessors go straight to the native control, so NativeControl must be set first.
        /// </summary>
        public string Document
        {
            get
            {
                return mNativeControl.Document;
            }
            set
            {
                mNativeControl.Document = value;
            }
        }
    }
}
