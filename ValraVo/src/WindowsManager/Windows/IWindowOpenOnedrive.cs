namespace ValraVo.WindowsManager.Windows
{
    /// <summary>
    /// The OneDrive dialog that opens a file. WindowManager finds it by this interface.
    /// </summary>
    public interface IWindowOpenOnedrive
        : IWindowSaveOpenOnedrive
    {
    }
}
