/*
 * Stores and loads thumbnail images for DSP plugins as files whose native path the application
 * builds from the plugin type and name. Saving copies a stream into that file. Loading returns the
 * file's bytes as an in-memory stream, and null info or a missing file falls back to an embedded
 * icon.
 */
namespace ValraVo
{
	using static SharpDepend.Manager;
	using System.IO;
	using SoundEngine3.DspPlugins;
	using ValraVo.Resources;

	public class DspThumbnails
	{
		private IValraVoApplication mApplication;

		public DspThumbnails(IValraVoApplication application)
		{
			mApplication = application;
		}

		public bool HasThumbIcon(DspPluginInfo dspInfo)
		{
			string thumbPath = GetThumbnailPath(dspInfo);
			return FileManager.PathExist(thumbPath, false);
		}

		public void SaveThumbIcon(DspPluginInfo dspInfo, Stream stream)
		{
			string thumbPath = GetThumbnailPath(dspInfo);

			using (Stream s = FileManager.CreateFile(thumbPath))
			{
				byte[] bytes = new byte[stream.Length];
				// Rewinds first so the whole source is copied, which needs a seekable stream with
				// a known Length.
				stream.Position = 0;
				stream.Read(bytes, 0, bytes.Length);
				s.Write(bytes, 0, bytes.Length);
			}
		}

		public Stream GetThumbIcon(DspPluginInfo dspInfo)
		{
			if (dspInfo != null && HasThumbIcon(dspInfo))
			{
				string thumbPath = GetThumbnailPath(dspInfo);

				using (Stream s = FileManager.OpenFile(thumbPath))
				{
					byte[] bytes = new byte[s.Length];
					s.Read(bytes, 0, bytes.Length);

					Stream stream = new MemoryStream(bytes);
					return stream;
				}
			}
			else
				return EmbeddedResources.GetResource("Images/Icons/AlbumCoverIcon.jpg");
		}

		private string GetThumbnailPath(DspPluginInfo dspInfo)
		{
			string name = string.Format("{0}{1}_{2}.png", "DspThumnails/", dspInfo.DspType.ToString(), dspInfo.Name);

			return mApplication.GetNativePath(name);
		}
	}
}
