/*
 * OneDrive open and save window. It is given a control and extensions, filled with folder and file
 * items, and raises ItemClicked and OKClicked with a string.
 */
using System;
using ValraVo.Storage.FileSystemStorage.BuiltInPlugins;

namespace ValraVo.WindowsManager.Windows
{
    public interface IWindowSaveOpenOnedrive
        : IWindowContent
    {
        event Action<OnedriveItem> ItemClicked;
        event Action<String> OKClicked;

        String Extensions { get; set; }

        void OnClearItems();
        void OnAddFolder(OnedriveItem folder);
        void OnAddFile(OnedriveItem file);

        void SetOnedriveControl(IOnedriveControl onedriveControl);
    }
}
