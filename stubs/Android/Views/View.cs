// Stand-in for Android.Views.View (Mono.Android): a view in a tree of views. Layout gives it its
// frame (OnSizeChanged when the size changes, then OnLayout); it is attached to the window while
// its tree hangs in an activity's window; Invalidate (PostInvalidate from any thread) asks for OnDraw
// on the main Looper, on a canvas over the screen at the view's place.
using System;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;

namespace Android.Views
{
    public class View : Java.Lang.Object
    {
        /// <summary>
        /// The screen (the display's 1280x720) that the windows' views draw on.
        /// </summary>
        internal static readonly Bitmap Screen = new Bitmap(1280, 720);

        bool mLayoutRequested;
        bool mDrawRequested;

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

        public bool IsAttachedToWindow { get; private set; }

        public bool IsLaidOut { get; private set; }

        public int Left { get; private set; }
        public int Top { get; private set; }
        public int Right { get; private set; }
        public int Bottom { get; private set; }

        public int Width
        {
            get { return Right - Left; }
        }

        public int Height
        {
            get { return Bottom - Top; }
        }

        /// <summary>
        /// Places the view in its parent; a new size reaches OnSizeChanged and asks for a draw.
        /// </summary>
        public void Layout(int l, int t, int r, int b)
        {
            int oldw = Width, oldh = Height;
            bool changed = l != Left || t != Top || r != Right || b != Bottom;
            Left = l;
            Top = t;
            Right = r;
            Bottom = b;
            IsLaidOut = true;
            if (Width != oldw || Height != oldh)
            {
                OnSizeChanged(Width, Height, oldw, oldh);
                Invalidate();
            }
            OnLayout(changed, l, t, r, b);
        }

        protected virtual void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
        }

        /// <summary>
        /// A laid-out view is laid out again in its frame on the next turn of the main Looper.
        /// </summary>
        public void RequestLayout()
        {
            if (!IsLaidOut || mLayoutRequested)
                return;
            mLayoutRequested = true;
            new Handler(Looper.MainLooper).Post(() =>
            {
                mLayoutRequested = false;
                Layout(Left, Top, Right, Bottom);
            });
        }

        /// <summary>
        /// The view's top-left corner on the screen (the window fills the screen).
        /// </summary>
        public void GetLocationOnScreen(int[] location)
        {
            location[0] = location[1] = 0;
            for (View view = this; view != null; view = view.Parent)
            {
                location[0] += view.Left;
                location[1] += view.Top;
            }
        }

        /// <summary>
        /// An attached view is drawn (OnDraw) on the next turn of the main Looper.
        /// </summary>
        public void Invalidate()
        {
            if (!IsAttachedToWindow || mDrawRequested)
                return;
            mDrawRequested = true;
            new Handler(Looper.MainLooper).Post(() =>
            {
                mDrawRequested = false;
                var at = new int[2];
                GetLocationOnScreen(at);
                if (IsAttachedToWindow)
                    OnDraw(new Canvas(Screen, at[0], at[1]));
            });
        }

        /// <summary>
        /// Invalidate from any thread: posted to the main Looper.
        /// </summary>
        public void PostInvalidate()
        {
            new Handler(Looper.MainLooper).Post(Invalidate);
        }

        protected virtual void OnDraw(Canvas canvas)
        {
        }

        protected virtual void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
        }

        internal virtual void DispatchAttachedToWindow()
        {
            IsAttachedToWindow = true;
            OnAttachedToWindow();
            Invalidate();
        }

        internal virtual void DispatchDetachedFromWindow()
        {
            OnDetachedFromWindow();
            IsAttachedToWindow = false;
        }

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
