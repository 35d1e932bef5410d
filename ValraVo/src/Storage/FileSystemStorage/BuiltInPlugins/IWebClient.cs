/*
 * Web client that opens a URI for reading and raises events for progress and completion.
 */
using System;

namespace ValraVo.Storage.FileSystemStorage.BuiltInPlugins
{
    public interface IWebClient
    {
        event DownloadProgressChangedEventHandler DownloadProgressChanged;
        event OpenReadCompletedEventHandler OpenReadCompleted;

        void OpenReadAsync(Uri Address);

    }
}
