/*
 * File browser window with a browse mode, a current path and the selected file.
 */
using System;
using RaltaTo.Core.Utils;

namespace ValraVo.WindowsManager.Windows
{
    public interface IFileBrowser 
        : IWindowContent
        , IViewer<FileBrowserController>
    {
        BrowseType BrowserType { get; set; }
        String SelectedFile { get; }
        String CurrentPath { get; set; }
    }
}
