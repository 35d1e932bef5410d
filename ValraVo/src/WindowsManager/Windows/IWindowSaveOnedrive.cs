namespace ValraVo.WindowsManager.Windows
{
    /// <summary>
    /// The OneDrive dialog that saves a file. WindowManager finds it by this interface.
    /// </summary>
    public interface IWindowSaveOnedrive
        : IWindowSaveOpenOnedrive
    {
    }
}
