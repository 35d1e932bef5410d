// Stand-in for Android.Views.ViewGroup (Mono.Android): a view holding child views. A child shares
// the group's attachment to the window; the group lays its children out at its top-left corner,
// each as large as its layout parameters say (the group's size for MatchParent or none).
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Util;

namespace Android.Views
{
    /// <summary>
    /// Android's ViewGroup is abstract and leaves OnLayout to subclasses; this one is concrete and
    /// lays out its children itself.
    /// </summary>
    public class ViewGroup : View
    {
        readonly List<View> mChildren = new List<View>();

        public ViewGroup(Context context) : base(context)
        {
        }

        public ViewGroup(Context context, IAttributeSet attrs) : base(context)
        {
        }

        public ViewGroup(Context context, IAttributeSet attrs, int defStyle) : base(context)
        {
        }

        protected ViewGroup(IntPtr javaReference, Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public void AddView(View child)
        {
            if (child.Parent != null)
                throw new InvalidOperationException("The specified child already has a parent.");
            child.Parent = this;
            mChildren.Add(child);
            if (IsAttachedToWindow)
                child.DispatchAttachedToWindow();
            RequestLayout();
        }

        public void RemoveView(View child)
        {
            if (mChildren.Remove(child))
                Detach(child);
        }

        public void RemoveAllViews()
        {
            var children = mChildren.ToArray();
            mChildren.Clear();
            foreach (var child in children)
                Detach(child);
        }

        void Detach(View child)
        {
            child.Parent = null;
            if (IsAttachedToWindow)
                child.DispatchDetachedFromWindow();
        }

        protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
            foreach (var child in mChildren.ToArray())
            {
                var p = child.LayoutParameters;
                // Any negative size, WrapContent too, becomes the group's: a 200x(-2) child of a
                // 1280x720 group gets 200x720, as nothing is measured.
                child.Layout(0, 0, p != null && p.Width >= 0 ? p.Width : Width, p != null && p.Height >= 0 ? p.Height : Height);
            }
        }

        internal override void DispatchAttachedToWindow()
        {
            base.DispatchAttachedToWindow();
            foreach (var child in mChildren.ToArray())
                child.DispatchAttachedToWindow();
        }

        internal override void DispatchDetachedFromWindow()
        {
            foreach (var child in mChildren.ToArray())
                child.DispatchDetachedFromWindow();
            base.DispatchDetachedFromWindow();
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public int Width { get; set; }
            public int Height { get; set; }
        }
    }
}
