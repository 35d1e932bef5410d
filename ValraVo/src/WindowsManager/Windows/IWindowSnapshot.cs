namespace ValraVo.WindowsManager.Windows
{
    /// <summary>
    /// The snapshot window. WindowManager finds it by this interface.
    /// </summary>
    public interface IWindowSnapshot
        : IWindowContent
    {
    }
}
