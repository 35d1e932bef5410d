// Stand-in for the platform of Xamarin.Forms.Platform.Android (Platform and its root view,
// PlatformRenderer): shows a page in the activity's window. The page is laid out at the window's
// size and its elements are platform-enabled, as their renderers enable them on Android; each view
// with a registered renderer (ExportRenderer) gets one, is handed to it (OnElementChanged), and the
// renderer is attached to the window at the view's bounds on the screen. Views joining the page get
// theirs, views leaving it lose theirs (detached), and changed bounds are followed on the next
// layout. Views with no registered renderer have no native view here.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Android.Content;
using Android.Views;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    class PlatformRenderer : ViewGroup, IDisposable
    {
        readonly Page mPage;
        readonly HashSet<VisualElement> mElements = new HashSet<VisualElement>();
        readonly Dictionary<VisualElement, IVisualElementRenderer> mRenderers = new Dictionary<VisualElement, IVisualElementRenderer>();

        public PlatformRenderer(Context context, Page page) : base(context)
        {
            mPage = page;
            Add(page);
        }

        /// <summary>
        /// An element that is on the page, with the elements below it.
        /// </summary>
        public void Add(Element element)
        {
            var view = element as VisualElement;
            if (view == null || mElements.Contains(view) || !IsOnPage(view))
                return;
            mElements.Add(view);
            view.IsPlatformEnabled = true;
            view.PropertyChanged += Element_PropertyChanged;

            var type = Registrar.Registered.GetHandlerTypeForObject(view);
            if (type != null)
            {
                var renderer = (IVisualElementRenderer)Activator.CreateInstance(type);
                renderer.SetElement(view);
                mRenderers.Add(view, renderer);
                AddView(renderer.View);
            }

            foreach (var child in ((IElementController)view).LogicalChildren)
                Add(child);
        }

        /// <summary>
        /// An element that left the page (each element below it leaves on its own).
        /// </summary>
        public void Remove(Element element)
        {
            var view = element as VisualElement;
            if (view == null || !mElements.Remove(view))
                return;
            view.PropertyChanged -= Element_PropertyChanged;

            IVisualElementRenderer renderer;
            if (mRenderers.TryGetValue(view, out renderer))
            {
                mRenderers.Remove(view);
                RemoveView(renderer.View);
            }
        }

        bool IsOnPage(Element element)
        {
            while (element != null && element != mPage)
                element = element.Parent;
            return element != null;
        }

        void Element_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == VisualElement.XProperty.PropertyName || e.PropertyName == VisualElement.YProperty.PropertyName
                || e.PropertyName == VisualElement.WidthProperty.PropertyName || e.PropertyName == VisualElement.HeightProperty.PropertyName)
                RequestLayout();
        }

        protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
            base.OnSizeChanged(w, h, oldw, oldh);
            float density = Resources.DisplayMetrics.Density;
            mPage.Layout(new Rectangle(0, 0, w / density, h / density));
        }

        /// <summary>
        /// Each renderer at its element's bounds on the page, in pixels.
        /// </summary>
        protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
            float density = Resources.DisplayMetrics.Density;
            foreach (var pair in mRenderers.ToArray())
            {
                var bounds = pair.Key.Bounds;
                for (var parent = pair.Key.Parent as VisualElement; parent != null; parent = parent.Parent as VisualElement)
                    bounds = bounds.Offset(parent.X, parent.Y);
                int x = (int)Math.Round(bounds.X * density);
                int y = (int)Math.Round(bounds.Y * density);
                pair.Value.View.Layout(x, y, x + Math.Max(0, (int)Math.Round(bounds.Width * density)), y + Math.Max(0, (int)Math.Round(bounds.Height * density)));
            }
        }

        public void Dispose()
        {
            foreach (var view in mElements)
                view.PropertyChanged -= Element_PropertyChanged;
            mElements.Clear();
            mRenderers.Clear();
            RemoveAllViews();
        }
    }
}
