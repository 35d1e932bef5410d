using OneDrive;
using OneDrive.Http;
using static SharpDepend.Manager;
using System;
using ValraVo.Storage.FileSystemStorage.BuiltInPlugins;

namespace RaltaTo.Shared
{
	public class OriginalWebClient : IWebClient
	{
		public event DownloadProgressChangedEventHandler DownloadProgressChanged;
		public event OpenReadCompletedEventHandler OpenReadCompleted;

		/// <summary>
		/// Reads on a background thread, polling every 100 ms. OpenReadCompleted is raised on that
		/// thread, not the UI thread, and not at all when the request fails.
		/// </summary>
		public void OpenReadAsync(Uri Address)
		{
			WrappedHttpClientRequest httpClient = new WrappedHttpClientRequest(Address);
			httpClient.Method = "GET";
			ThreadManager.RunThread("HttpClientRequest", new Action(() =>
			{
				var task = httpClient.GetResponseAsync();
				while (!task.IsCompleted)
				{
					ThreadManager.Sleep(100);
				}
				// A failed request ends the read here, so its error does not end the app.
				if (task.IsFaulted || task.IsCanceled)
					return;
				var task2 = task.Result.GetResponseStreamAsync();
				while (!task2.IsCompleted)
				{
					ThreadManager.Sleep(100);
				}
				var lenght = task2.Result.Length;
				var buffer = new byte[lenght];
				// One Read call may return fewer bytes than Length; the stream given to the
				// handler is left positioned after what was read.
				task2.Result.Read(buffer, 0, buffer.Length);
				var contentString = System.Text.Encoding.UTF8.GetString(buffer, 0, buffer.Length);
				OpenReadCompletedEventHandler callback = OpenReadCompleted;
				if (callback != null)
				{
					callback(this, new OpenReadCompletedEventArgs()
					{
						ContentType = task.Result.ContentType,
						Stream = task2.Result,
						ContentHeaders = task.Result.ContentHeaders
					});
				}
			}));
		}
	}
}
