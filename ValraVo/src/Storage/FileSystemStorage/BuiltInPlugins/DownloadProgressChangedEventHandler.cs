/*
 * Delegate for download progress changes, carrying the sender and event arguments.
 */
namespace ValraVo.Storage.FileSystemStorage.BuiltInPlugins
{
    public delegate void DownloadProgressChangedEventHandler(object sender, DownloadProgressChangedEventArgs e);
}
