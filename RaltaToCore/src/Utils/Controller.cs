/*
 * Base class for controllers that keeps the viewer given to its constructor, readable only by
 * subclasses.
 */
namespace RaltaTo.Core.Utils
{
    public abstract class Controller<TViewer>
    {
        protected TViewer Viewer { get; private set; }

        public Controller(TViewer viewer)
        {
            Viewer = viewer;
        }
    }
}
