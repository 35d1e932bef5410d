/*
 * Holds an untyped native control object and offers two notifications. OnNativeViewChanged fires
 * on every NativeControl assignment, even with the same value. OnNativeSizeChanged fires only when
 * someone calls RaiseOnNativeSizeChanged.
 */
using System;
using Xamarin.Forms;

namespace SharpDepend.XamarinForms.Controls
{
    public delegate void EventOnNativeSizeChanged(double width, double height);
    public class NativeView : View
    {
        object mNativeControl;

        public event Action OnNativeViewChanged;

        public event EventOnNativeSizeChanged OnNativeSizeChanged;

        public void RaiseOnNativeSizeChanged(double width, double height)
        {
            // The handler is copied first so a subscriber removed after the null check cannot
            // leave a null delegate to invoke.
            EventOnNativeSizeChanged handle = OnNativeSizeChanged;
            if (handle != null)
                handle(width, height);
        }
        public object NativeControl
        {
            get { return mNativeControl; }
            set
            {
                mNativeControl = value;
                var handle = OnNativeViewChanged;
                if (handle != null)
                {
                    handle();
                }
            }
        }
    }
}
