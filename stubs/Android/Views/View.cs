// Stand-in for Android.Views.View (Mono.Android): a view in a tree of views; nothing is drawn here.
using System;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;

namespace Android.Views
{
    public class View : Java.Lang.Object
    {
        public View(Context context)
        {
            Context = context;
        }

        protected View(IntPtr javaReference, Runtime.JniHandleOwnership transfer)
        {
        }

        public Context Context { get; private set; }

        public Resources Resources
        {
            get { return Context.Resources; }
        }

        public ViewGroup Parent { get; internal set; }

        public ViewGroup.LayoutParams LayoutParameters { get; set; }

        public ViewStates WindowVisibility
        {
            get { return ViewStates.Visible; }
        }

        /// <summary>
        /// Asks for OnDraw; there is no screen to draw on here.
        /// </summary>
        public void Invalidate()
        {
        }

        protected virtual void OnDraw(Canvas canvas)
        {
        }

        protected virtual void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
        }

        /// <summary>
        /// Called when the view is put on a window; no window exists here.
        /// </summary>
        protected virtual void OnAttachedToWindow()
        {
        }

        protected virtual void OnDetachedFromWindow()
        {
        }

        public virtual bool DispatchTouchEvent(MotionEvent e)
        {
            return false;
        }
    }

    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8
    }
}
