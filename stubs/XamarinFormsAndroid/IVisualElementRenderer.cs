// Stand-in for Xamarin.Forms.Platform.Android.IVisualElementRenderer: the native view standing for
// an element, given its element by the platform.
namespace Xamarin.Forms.Platform.Android
{
    public interface IVisualElementRenderer
    {
        VisualElement Element { get; }

        global::Android.Views.View View { get; }

        void SetElement(VisualElement element);
    }
}
