/*
 * File browser modes: open a file, save a file, or pick a folder.
 */
namespace ValraVo.WindowsManager.Windows
{
    public enum BrowseType
    {
        OpenFile,
        SaveFile,
        SelectFolder
    }
}
