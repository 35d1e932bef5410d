/*
 * Wraps a page control of type T in a dockable panel. The constructor creates the page, makes it
 * the panel's content, sends its preview key presses to the main window and takes its name.
 * Initialize later passes the application to the page. On each GUI update raised by the core, the
 * panel checks whether the page is on screen inside its parent and calls OnFocus or OnUnfocus.
 * ShowDock activates or floats a layout item that only arrives through InitializeFromRuntime, so
 * until that call ShowDock does nothing.
 */
using System;
using System.Linq;
using ValraVo.DockablePanels;
using ValraVo;
using ValraVo.ApplicationInterface;
using System.Windows;
using System.Runtime.CompilerServices;
using System.Reflection.Emit;
using System.Windows.Controls;
using Xceed.Wpf.AvalonDock;
using Xceed.Wpf.AvalonDock.Layout;

namespace OblaTo.Controls
{
    public class ZBaseDock<T> : BaseDock where T : UserControl, IPage, new()
    {
        private DockingManager mDockingManager;
        private LayoutAnchorablePane mRootContent = null;
        /// <summary>
        /// The layout item given to InitializeFromRuntime; it stays null until then, and
        /// IsInitializedFromRuntime reports that.
        /// </summary>
        private LayoutContent mInnerContent = null;
        private T mZContent;
        /// <summary>
        /// Becomes true on the first ZContent assignment, after which any later assignment throws.
        /// </summary>
        private bool mContentSet;
        private MainWindow mMainWindow;

        public virtual T ZContent
        {
            get
            {
                return mZContent;
            }
            set 
            {
                if (mContentSet)
                    throw new NotSupportedException("Right now you can only set ZContent only once.");
                this.Content = value;
                this.mZContent = value;
                this.mContentSet = true;
            }
        }

        public override string Image
        {
            get
            {
                return ZContent.Image;
            }
        }

        public ZBaseDock(IValraVoApplication application, MainWindow mainWindow, DockingManager dockingManager, LayoutAnchorablePaneGroup group)
            :base(application, group)
        {
            this.mMainWindow = mainWindow;
            this.mDockingManager = dockingManager;
            application.Core.OnGUIUpdate += new Action(application_OnGUIUpdate);
            // The ZContent setter also makes the page this panel's Content, so the page is
            // displayed from construction on.
            ZContent = new T();
            ZContent.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(MZContent_KeyDown);
            // The dock takes the page's Name, which each page sets in its own constructor.
            this.Name = ZContent.Name;
        }

        private void MZContent_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            mMainWindow.GlobalKeyDown(sender, e);
        }

        public override void Initialize()
        {
            ZContent.Initialize(RaltaToApplication);
        }

        void application_OnGUIUpdate()
        {
            // The page's parent is the visibility container; a parent that is not a
            // FrameworkElement makes this cast throw.
            if (IsUserVisible(ZContent, (FrameworkElement)ZContent.Parent))
                OnFocus();
            else
                OnUnfocus();
        }

        private bool IsUserVisible(FrameworkElement element, FrameworkElement container)
        {
            if (!element.IsVisible)
                return false;

            // TransformToAncestor below needs the container to be an ancestor, so a page outside
            // it counts as not visible.
            if(!container.IsAncestorOf(element))
                return false;

            // Get the element's bounding rectangle relative to the container's bounds
            Rect bounds = element.TransformToAncestor(container).TransformBounds(new Rect(0, 0, element.ActualWidth, element.ActualHeight));
            // The container's own area in its coordinates. The page counts as visible when its
            // top-left or bottom-right corner lies inside this area. For example, a 100x100
            // container and page bounds from (90,90) to (190,190) count as visible because (90,90)
            // is inside.
            Rect rect = new Rect(0, 0, container.ActualWidth, container.ActualHeight);

            // Do the rectangle intersect?
            return rect.Contains(bounds.TopLeft) || rect.Contains(bounds.BottomRight);
        }

        public override void InitializeFromRuntime(object parameter)
        {
            this.mInnerContent = (LayoutContent)parameter;
        }

        public override bool IsInitializedFromRuntime()
        {
            return mInnerContent != null;
        }

        /// <summary>
        /// Brings the page's docked content to the front; a popup floats it in its own window.
        /// </summary>
        public override void ShowDock(bool popup)
        {
            // Only a LayoutAnchorable can float. Other layout content is activated even when a
            // popup is asked for.
            LayoutAnchorable anchorable = mInnerContent as LayoutAnchorable;
            if (popup && anchorable != null)
                anchorable.Float();
            else if (mInnerContent != null)
                mInnerContent.IsActive = true;
        }
    }
}
