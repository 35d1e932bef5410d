/*
 * A LinearLayout subclass that, after the base handling, passes each size change to subscribers of
 * _OnSizeChanged as the new width and height. The four constructors only forward their arguments
 * to the matching LinearLayout constructors.
 */
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using SharpDepend.XamarinForms.Controls;

namespace SharpDepend.Android
{
    class LinearLayoutEx : LinearLayout
    {
        public event Action<int, int> _OnSizeChanged;

        public LinearLayoutEx(Context context)
            : base(context)
        {
            
        }

        public LinearLayoutEx(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            
        }

        public LinearLayoutEx(Context context, IAttributeSet attrs, int defStyle)
            : base(context, attrs, defStyle)
        {
            
        }

        protected LinearLayoutEx(IntPtr javaReference, global::Android.Runtime.JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
            base.OnSizeChanged(w, h, oldw, oldh);
            // Handlers get only the new width and height in pixels, and the old dimensions are
            // dropped.
            _OnSizeChanged(w, h);
        }
    }
}
