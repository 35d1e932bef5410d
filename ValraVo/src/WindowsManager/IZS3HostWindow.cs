namespace ValraVo.WindowsManager
{
    /// <summary>
    /// The window that hosts a plugin's editor. WindowManager finds it by this interface.
    /// </summary>
    public interface IZS3HostWindow
        : IWindowContent, ValraVo.DspPlugins.IGuiDspPluginHostWindow
    {
    }
}
