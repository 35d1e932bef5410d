/*
 * Result types that IOnedriveControl operations hand to their callbacks, each with a Success flag
 * and an Error, plus OnedriveStream, a memory stream that uploads its content to a OneDrive path
 * when disposed. A caller writes into the stream and disposes it; the upload then runs through the
 * control, and the memory is released only in the upload callback.
 */
using System;
using System.IO;
using ValraVo;

using static SharpDepend.Manager;

namespace ValraVo.Storage.FileSystemStorage.BuiltInPlugins
{
  public class OndedriveEventArgs : EventArgs
  {
    public bool Success { get; set; }
    public Exception Error { get; set; }
  }
  public class ListFilesResult : OndedriveEventArgs
  {
    public string[] Files { get; set; }
  }
  public class ListFoldersResult : OndedriveEventArgs
  {
    public string[] Folders { get; set; }
  }
  public class OpenFileResult : OndedriveEventArgs
  {
    public Stream FileStream { get; set; }
  }
  public class ExistResult : OndedriveEventArgs
  {
    public bool Exist { get; set; }
  }
  public class UploadFileResult : OndedriveEventArgs
  {

  }
  public class CreateFileResult : OndedriveEventArgs
  {
    public OnedriveStream FileStream { get; set; }
  }
  public class CreateFolderResult : OndedriveEventArgs
  {
  }


  public class OnedriveStream : MemoryStream
  {
    IOnedriveControl mOnedriveControl;
    string mStreamPath;
    public OnedriveStream(IOnedriveControl onedriveControl, string streamPath)
    {
      mOnedriveControl = onedriveControl;
      mStreamPath = streamPath;
    }
    bool mDisposing = false;
    /// <summary>
    /// Instead of freeing the buffer, disposing starts an upload of this stream's own content, with
    /// UploadFileDone as the callback. After a Dispose(true), later calls return early, so the
    /// content is uploaded only once.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (mDisposing)
      {
        return;
      }
      mDisposing = disposing;

      mOnedriveControl.UploadFile(this, mStreamPath, UploadFileDone);
    }

    private void UploadFileDone(object sender, UploadFileResult result)
    {
      // The memory buffer is released only after the upload reports back, so it stays readable
      // while the upload runs. A failed upload is shown, as nothing else reports it.
      base.Dispose(mDisposing);
      if (!result.Success)
        DialogManager.Show("Failed to save '" + mStreamPath + "' on OneDrive.", "OneDrive", SharpDepend.DialogIcon.Error);
    }
  }
}
