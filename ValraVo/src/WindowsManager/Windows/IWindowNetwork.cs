namespace ValraVo.WindowsManager.Windows
{
    /// <summary>
    /// The network window: finds and joins other running hosts. WindowManager finds it by this interface.
    /// </summary>
    public interface IWindowNetwork
        : IWindowContent
    {
    }
}
