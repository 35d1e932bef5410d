// Stand-in for Xamarin.Forms.Platform.Android.ViewRenderer<TView, TNativeView>: the native view
// group standing for a Xamarin.Forms view, with the native control it shows (laid out over the
// whole renderer).
using Android.Views;
using XView = Xamarin.Forms.View;

namespace Xamarin.Forms.Platform.Android
{
    public abstract class ViewRenderer<TView, TNativeView> : ViewGroup, IVisualElementRenderer
        where TView : XView
        where TNativeView : global::Android.Views.View
    {
        protected ViewRenderer() : base(Forms.Context)
        {
        }

        public TView Element { get; private set; }

        public TNativeView Control { get; private set; }

        VisualElement IVisualElementRenderer.Element
        {
            get { return Element; }
        }

        global::Android.Views.View IVisualElementRenderer.View
        {
            get { return this; }
        }

        /// <summary>
        /// Only stores the element and raises OnElementChanged; unlike Xamarin.Forms, no change to
        /// the element's properties reaches this renderer.
        /// </summary>
        public void SetElement(VisualElement element)
        {
            var oldElement = Element;
            Element = (TView)element;
            OnElementChanged(new ElementChangedEventArgs<TView>(oldElement, Element));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TView> e)
        {
        }

        protected void SetNativeControl(TNativeView control)
        {
            if (Control != null)
                RemoveView(Control);
            Control = control;
            AddView(control);
        }
    }
}
