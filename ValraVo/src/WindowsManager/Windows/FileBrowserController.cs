/*
 * Controller for a file browser that holds the browse mode, current path and selection, and
 * reports an accepted selection through a callback that fires at most once.
 */
using SharpDepend;
using RaltaTo.Core.Utils;
namespace ValraVo.WindowsManager.Windows
{
    public class FileBrowserController : Controller<IFileBrowser>
    {
        private DialogOpenSaveFileDialoigCallback mCallback;
        public FileBrowserController(IFileBrowser viewer)
            : base(viewer)
        {
        }
        public BrowseType BrowserType { get; set; }
        public string SelectedFile { get; internal set; }
        public string CurrentPath { get; set; }
        public void SetProcessCallbackOnce(DialogOpenSaveFileDialoigCallback callback)
        {
            mCallback = callback;
        }
        public void Accept()
        {
            if (mCallback != null)
                mCallback(true, SelectedFile, null);
            // The callback is cleared after the call, so a second Accept without a new callback
            // does nothing.
            mCallback = null;
        }
    }
}
