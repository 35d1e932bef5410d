// Stand-in for Android.Views.ViewGroup (Mono.Android): a view holding child views.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Util;

namespace Android.Views
{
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
        }

        public void RemoveView(View child)
        {
            if (mChildren.Remove(child))
                child.Parent = null;
        }

        public void RemoveAllViews()
        {
            foreach (var child in mChildren)
                child.Parent = null;
            mChildren.Clear();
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
