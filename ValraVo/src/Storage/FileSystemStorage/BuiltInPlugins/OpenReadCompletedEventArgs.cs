/*
 * Event argument types: an empty progress-change type and an open-read completion type carrying
 * response headers, the content type and the content stream.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ValraVo.Storage.FileSystemStorage.BuiltInPlugins
{
	public class DownloadProgressChangedEventArgs:EventArgs
	{
  }
	public class OpenReadCompletedEventArgs : EventArgs
	{
		public Dictionary<string, string> ContentHeaders { get; set; }

		public String ContentType { get; set; }

		public Stream Stream { get; set; }
	}
}
