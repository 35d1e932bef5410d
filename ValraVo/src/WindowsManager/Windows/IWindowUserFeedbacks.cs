namespace ValraVo.WindowsManager.Windows
{
    /// <summary>
    /// The window where the user sends feedback. WindowManager finds it by this interface.
    /// </summary>
    public interface IWindowUserFeedbacks
        : IWindowContent
    {
    }
}
