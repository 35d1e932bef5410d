/*
 * Delegate for read-open completion, carrying the sender and event arguments.
 */
namespace ValraVo.Storage.FileSystemStorage.BuiltInPlugins
{
    public delegate void OpenReadCompletedEventHandler(object sender, OpenReadCompletedEventArgs e);
}
