/*
 * Installs the Xamarin.Forms wrappers into the global SharpDepend.Manager. It wraps the current
 * graphics and multitouch managers and puts the wrappers in their place, and the Page overload
 * first sets a page-based dialog manager.
 */
using Xamarin.Forms;

namespace SharpDepend.XamarinForms
{
    public static class Manager
    {
        public static GraphicsDisplayManager GraphicsDisplayManager { get; private set; }
        public static MultiTouchManager MultiTouchManager { get; private set; }

        public static void Init(Page navigationPage)
        {
            SharpDepend.Manager.DialogManager = new DialogManager(navigationPage);
            Init();
        }

        public static void Init()
        {
            // The existing manager is read before it is replaced. A second Init would therefore
            // wrap the previous wrapper.
            GraphicsDisplayManager = new GraphicsDisplayManager(SharpDepend.Manager.GraphicsDisplayManager);
            SharpDepend.Manager.GraphicsDisplayManager = GraphicsDisplayManager;

            MultiTouchManager = new MultiTouchManager(SharpDepend.Manager.MultiTouch);
            SharpDepend.Manager.MultiTouch = MultiTouchManager;
        }

    }
}
