/*
 * Checks an update service for the latest version and downloads it. GetVersionData fetches text
 * from BaseAddress plus "WebServices/CheckLatestVersion" once and caches its semicolon-separated
 * fields: file name, version and URL. The properties fetch before reading, but
 * DownloadLatestVersionNow reads only the cache, so a property must be read first.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using ValraVo;
using OblaTo.Classes;

namespace PrireNex_3_WindowsDesktop.Classes
{
  class WebServices
  {
    IValraVoApplication mApplication;

    /// <summary>
    /// A null first field means nothing has been fetched yet; three slots let the indexes be read
    /// before fetching.
    /// </summary>
    string[] mLastData = new string[3];

    /// <summary>
    /// Setting: the base address of the update service (http://updates.example/ unless set).
    /// </summary>
    public static string BaseAddress = "http://updates.example/";

    public WebServices(IValraVoApplication application)
    {
      mApplication = application;
    }

    public bool IsNewVersionAvailable
    {
      get
      {
        try
        {
          GetVersionData();
          var version = mApplication.GetVersion();

          // Any failure, whether network, parse or a missing field, yields false.
          return Version.Parse(mLastData[1]) > version;
        }
        catch (Exception)
        {
          return false;
        }
      }
    }

    public string DownloadPath { get { return KnownFolders.GetPath(KnownFolder.Downloads); } }
    public Version LatestAvailableVersion
    {
      get
      {
        GetVersionData();
        // TryParse leaves the result null when the field does not parse.
        if (mLastData.Length > 1)
        {
          Version version;
          Version.TryParse(mLastData[1], out version);

          return version;
        }

        return new Version();
      }
    }

    public string LatestAvailableVersionFileUrl
    {
      get
      {
        GetVersionData();
        if (mLastData.Length >= 3)
        {
          return mLastData[2];
        }

        return string.Empty;
      }
    }

    public void DownloadLatestVersionNow(DownloadProgressChangedEventHandler downloadProgress)
    {
      try
      {
        var fileName = mLastData[0];
        var version = mLastData[1];
        var url = mLastData[2];

        var downloadFolder = DownloadPath;
        var baseFolder = Path.GetFullPath(string.IsNullOrEmpty(downloadFolder) ? "." : downloadFolder);
        // E.g. "Setup" and "1.2.0" give "Setup v1.2.0" in the download folder.
        var downloadPath = Path.GetFullPath(Path.Combine(baseFolder, fileName + " v" + version));

        var basePrefix = baseFolder.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
        // A name that resolves outside the base folder, e.g. through "..", ends the call without
        // downloading.
        if (!downloadPath.StartsWith(basePrefix, StringComparison.OrdinalIgnoreCase))
        {
          return;
        }

        using (var client = new WebClient())
        {
          client.DownloadProgressChanged += downloadProgress;
          client.DownloadFileAsync(new Uri(url), downloadPath);
        }
      }
      catch (Exception) { }
    }

    private void GetVersionData()
    {
      // If GetContent throws, the cache stays unset and the next call retries; an empty reply
      // splits into one empty field, which counts as fetched.
      if (mLastData[0] == null)
      {
        var filesListURL = BaseAddress + "WebServices/CheckLatestVersion";
        var filesList = GetContent(filesListURL);

        mLastData = filesList.Split(';');
      }
    }

    public string QuickGuideLink { get { return BaseAddress + "WebServices/QuickGuide/index=1"; } }

    public string GetContent(string urlAddress)
    {
      string data = string.Empty;

      HttpWebResponse response = null;
      StreamReader reader = null;

      try
      {
        HttpWebRequest request = (HttpWebRequest)WebRequest.Create(urlAddress);
        response = (HttpWebResponse)request.GetResponse();

        if (response.StatusCode == HttpStatusCode.OK)
        {
          Stream receiveStream = response.GetResponseStream();

          // With no charset header the reader uses its default UTF-8 decoding with byte-order-mark
          // detection.
          if (response.CharacterSet == null)
            reader = new StreamReader(receiveStream);
          else
            reader = new StreamReader(receiveStream, Encoding.GetEncoding(response.CharacterSet));

          data = reader.ReadToEnd();
        }
      }
      finally
      {
        // Both are disposed even when the request throws; the exception still propagates to the
        // caller.
        if (response != null)
          response.Dispose();
        if (reader != null)
          reader.Dispose();
      }

      return data;
    }
  }
}
