/*
 * Implements OpenReadAsync by sending a GET through WrappedHttpClientRequest on a worker thread
 * from ThreadManager, then passing the response stream, content type and headers to
 * OpenReadCompleted subscribers. The call returns at once, and results arrive only through that
 * event.
 */
using static SharpDepend.Manager;
using System;
using System.Text;
using OneDrive;
using OneDrive.Http;
using ValraVo.Storage.FileSystemStorage.BuiltInPlugins;

namespace RaltaTo.Shared
{
    public class OriginalWebClient : IWebClient
    {
        #region Events

        public event DownloadProgressChangedEventHandler DownloadProgressChanged;
        public event OpenReadCompletedEventHandler OpenReadCompleted;

        #endregion
        /// <summary>
        /// Runs the GET on a separate thread and polls every 100 ms until each task finishes.
        /// OpenReadCompleted is raised on that thread.
        /// </summary>
        public void OpenReadAsync(Uri Address)
        {

            var httpClient = new WrappedHttpClientRequest(Address);
            httpClient.Method = "GET";

            // The lambda is cast to Action so it matches the parameter type RunThread expects.
            ThreadManager.RunThread("HttpClientRequest", (Action)(() =>
            {
                var responseTask = httpClient.GetResponseAsync();

                while (!responseTask.IsCompleted)
                {
                    ThreadManager.Sleep(100);
                }


                // A faulted or cancelled request ends the thread without raising
                // OpenReadCompleted, so subscribers hear nothing for that request.
                if (responseTask.IsFaulted || responseTask.IsCanceled)
                    return;

                var result = responseTask.Result;

                var task2 = result.GetResponseStreamAsync();

                while (!task2.IsCompleted)
                {
                    ThreadManager.Sleep(100);
                }


                var responseStream = task2.Result;

                // The buffer is sized from the stream's Length, so the stream must report its
                // length.
                var bytes = new byte[responseStream.Length];
                responseStream.Read(bytes, 0, bytes.Length);
                var xml = Encoding.UTF8.GetString(bytes, 0, bytes.Length);
                // Rewinds after the full read so subscribers read the body from its start.
                responseStream.Position = 0;

                // With no subscribers the response is read and then dropped.
                if (OpenReadCompleted != null)
                    OpenReadCompleted(this, new OpenReadCompletedEventArgs { ContentType = result.ContentType, Stream = responseStream, ContentHeaders = result.ContentHeaders });
                return;
            }));


        }
    }
}
