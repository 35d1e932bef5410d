/*
 * Exposes OneDrive as a file-system plugin by turning callback-based IOnedriveControl calls into
 * blocking methods. Each operation starts its request inside Try, which retries when starting
 * throws, then polls with Wait until the callback has stored the result and set a flag. Files are
 * written through the stream from CreateFile, which uploads when disposed. The open and save
 * dialogs share one window field and one callback field, so the dialog shown last receives the OK
 * click, and folder clicks in that window trigger new listings.
 */
using System;
using RaltaTo.Core.Storage.FileSystemStorage;
using System.IO;
using SharpDepend;
using RaltaTo.Core;
using static SharpDepend.Manager;
using ValraVo.WindowsManager.Windows;

namespace ValraVo.Storage.FileSystemStorage.BuiltInPlugins
{
	class OnedriveFileManagerPlugin : FileSystemPluginBase
	{
		IValraVoApplication mApplication;
    IOnedriveControl mOnedriveControl;
    IWindowSaveOpenOnedrive mOnedriveSaveOpenWindow;
    /// <summary>
    /// Called in the constructor with a client id and secret, so it must be assigned before any
    /// instance is created; if it returns null, no connection handler is attached.
    /// </summary>
    internal static Func<string, string, IOnedriveControl> CreateControlFunction;
    

    public OnedriveFileManagerPlugin(IValraVoApplication application, FileSystemManager pluginOwner) : base(pluginOwner)
    {
      mApplication = application;

      var client_id = "YOUR_CLIENT_ID";
      var client_secret = "YOUR_CLIENT_SECRET";
      mOnedriveControl = CreateControlFunction(client_id, client_secret);
      if (mOnedriveControl != null)
      {
        mOnedriveControl.OnConnected += new EventHandler(Onedrive_OnConnected);
      }
    }

		public override object DisplayLoad
		{
			get { return "Open from OneDrive"; }
		}

		public override object DisplaySave
		{
			get { return "Save on OneDrive"; }
		}

    /// <summary>
    /// Opening a folder empties the window and requests its subfolders and files; the files arrive
    /// in ListFilesResult.
    /// </summary>
    private void MOnedriveWindow_ItemClicked(OnedriveItem obj)
    {
      if (obj.IsFolder)
      {
        mOnedriveSaveOpenWindow.OnClearItems();
        mOnedriveControl.ListFolders(obj.Path, ListFoldersResult);
        mOnedriveControl.ListFiles(obj.Path, ListFilesResult);
      }
    }

    /// <summary>
    /// After connecting, the window receives a null control, as the dialogs do for an authorized
    /// session, and the root, named by an empty path, is listed.
    /// </summary>
    private void Onedrive_OnConnected(object sender, EventArgs e)
    {
      var control = (IOnedriveControl)sender;
      mOnedriveSaveOpenWindow.SetOnedriveControl(null);
      control.ListFiles("", ListFilesResult);
    }

    private void ListFoldersResult(object sender, ListFoldersResult result)
    {
    }
    /// <summary>
    /// Only names ending in .zssln in any letter case, such as "Song.ZSSLN", are added to the
    /// window as file items.
    /// </summary>
    private void ListFilesResult(object sender, ListFilesResult result)
    {
      foreach (var file in result.Files)
      {
        if (file.ToLower().EndsWith(".zssln"))
        {
          var item = new OnedriveItem();
          item.Path = file;
          item.IsFile = true;
          mOnedriveSaveOpenWindow.OnAddFile(item);
        }
      }
    }

		public override void Dispose()
		{
     
		}

		#region Operations

    /// <summary>
    /// Runs the action up to five times, sleeping 200 ms after each throw, and rethrows the fifth
    /// exception. Only exceptions thrown while starting a request are caught; errors reported later
    /// through a callback are not retried.
    /// </summary>
    void Try(Action action)
    {
      var count = 5;
      var done = false;
      while (!done)
      {
        try
        {
          action();
          done = true;
        }
        catch (Exception)
        {
          ThreadManager.Sleep(200);
          count--;
          if (count == 0) throw;
        }
      }
    }
		/// <summary>
		/// Copies in 1024-byte chunks until Read returns 0; the final zero-length Write adds
		/// nothing. Leaving the using block disposes the OnedriveStream and so starts the upload.
		/// </summary>
		public override void CopyFile(Stream stream, string destinationPath)
		{
			using (var fileStream = CreateFile(destinationPath))
			{
				var buffer = new byte[1024];
				int readed = 1024;
				while (readed > 0)
				{
					readed = stream.Read(buffer, 0, 1024);
					fileStream.Write(buffer, 0, readed);
				}
			}
		}

		/// <summary>
		/// Blocks until the callback hands back the stream; callers write into it and must dispose
		/// it to have the file saved.
		/// </summary>
		public override System.IO.Stream CreateFile(string path)
		{
      Stream toReturn = null;
      var finish = false;
      Try(() =>
      {
        mOnedriveControl.CreateFile(path, (object sender, CreateFileResult result) =>
        {
          toReturn = result.FileStream;
          finish = true;
        });
      });
      Wait(ref finish);
      return toReturn;
		}

		public override void CreateFolder(string path)
		{
      var finish = false;
      Try(() =>
      {
        mOnedriveControl.CreateFolder(path, (object sender, CreateFolderResult result) =>
        {
          finish = true;
        });
      });
      Wait(ref finish);
		}

		/// <summary>
		/// Deleting and moving are not offered by this plugin and throw NotSupportedException.
		/// </summary>
		public override void DeleteFile(string filePath)
		{
			throw new NotSupportedException();
		}

		public override void DeleteFolder(string folderPath)
		{
			throw new NotSupportedException();
		}

    /// <summary>
    /// Polls every 10 ms with no time limit, so the caller stays blocked until the callback sets
    /// the flag; the flag is a captured local, so the callback's write reaches this loop through
    /// the ref.
    /// </summary>
    static void Wait(ref bool finish)
    {
      while (!finish)
      {
        ThreadManager.Sleep(10);
      }
    }

		public override string[] ListFiles(string folderPath)
		{
      string[] toReturn = null;
      var finish = false;
      Try(() =>
      {
        mOnedriveControl.ListFiles(folderPath, (object sender, ListFilesResult result) =>
        {
          toReturn = result.Files;
          finish = true;
        });
      });
      Wait(ref finish);
      return toReturn;
		}

		public override string[] ListFolders(string folderPath)
		{
      string[] toReturn = null;
      var finish = false;
      Try(() =>
      {
        mOnedriveControl.ListFolders(folderPath, (object sender, ListFoldersResult result) =>
        {
          toReturn = result.Folders;
          finish = true;
        });
      });
      Wait(ref finish);
      return toReturn;
		}

		public override void MoveFile(string sourcePath, string destinationPath)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// An error reported by the callback is rethrown here, after the wait, on the calling
		/// thread.
		/// </summary>
		public override System.IO.Stream OpenFile(string path)
		{
      System.IO.Stream toReturn=null;
      Exception exception = null;
      var finish = false;
      Try(() =>
      {
        mOnedriveControl.OpenFile(path, (object sender, OpenFileResult result) =>
        {
          toReturn = result.FileStream;
          finish = true;
          exception = result.Error;
        });
      });
      Wait(ref finish);
      if (exception != null)
        throw exception;
      return toReturn;
		}

		public override bool PathExist(string path, bool directory)
		{
      bool exist = false;
      var finish = false;
      Try(() =>
      {
        mOnedriveControl.Exist(path, directory, (object sender, ExistResult result) =>
        {
          exist = result.Exist;
          finish = true;
        });
      });
      Wait(ref finish);
      return exist;
		}

		/// <summary>
		/// Stores the callback and parameter for MOnedriveWindow_OKClicked. An authorized control
		/// is passed to the window as null; otherwise the control itself is passed. Each handler is
		/// removed before it is added, so a window object returned again by ShowWindow keeps one
		/// subscription.
		/// </summary>
		public override void ShowSaveFileDialog(string title, string extensions, string defaultPath, DialogOpenSaveFileDialoigCallback callback, object parameter = null)
		{
			mSaveCallback = callback;
			mParameter = parameter;

      mOnedriveSaveOpenWindow = mApplication.Core.Windows.ShowWindow<IWindowSaveOnedrive>();
      if (mOnedriveControl.IsAuthorizated)
      {
        mOnedriveSaveOpenWindow.SetOnedriveControl(null);
      }
      else
      {
        mOnedriveSaveOpenWindow.SetOnedriveControl(mOnedriveControl);
      }
      
      mOnedriveSaveOpenWindow.Extensions=extensions;
      mOnedriveSaveOpenWindow.ItemClicked -= MOnedriveWindow_ItemClicked;
      mOnedriveSaveOpenWindow.ItemClicked += MOnedriveWindow_ItemClicked;
      mOnedriveSaveOpenWindow.OKClicked -= MOnedriveWindow_OKClicked;
      mOnedriveSaveOpenWindow.OKClicked += MOnedriveWindow_OKClicked;

      
		}

		#endregion
    DialogOpenSaveFileDialoigCallback mSaveCallback;
    object mParameter;


    /// <summary>
    /// Always reports success with the chosen path, using whichever callback and parameter the last
    /// dialog call stored.
    /// </summary>
    private void MOnedriveWindow_OKClicked(string path)
		{
      mSaveCallback(true, path, mParameter);
    }

		/// <summary>
		/// Same as ShowSaveFileDialog but shows the open window; both methods share mSaveCallback
		/// and mParameter.
		/// </summary>
		public override void ShowOpenFileDialog(string title, string extensions, string defaultPath, DialogOpenSaveFileDialoigCallback callback, object parameter = null)
		{
			mSaveCallback = callback;
			mParameter = parameter;

      mOnedriveSaveOpenWindow = mApplication.Core.Windows.ShowWindow<IWindowOpenOnedrive>();
      if (mOnedriveControl.IsAuthorizated)
      {
        mOnedriveSaveOpenWindow.SetOnedriveControl(null);
      }
      else
      {
        mOnedriveSaveOpenWindow.SetOnedriveControl(mOnedriveControl);
      }
      mOnedriveSaveOpenWindow.Extensions = extensions;
      mOnedriveSaveOpenWindow.ItemClicked -= MOnedriveWindow_ItemClicked;
      mOnedriveSaveOpenWindow.ItemClicked += MOnedriveWindow_ItemClicked;
      mOnedriveSaveOpenWindow.OKClicked -= MOnedriveWindow_OKClicked;
      mOnedriveSaveOpenWindow.OKClicked += MOnedriveWindow_OKClicked;
		}
    /// <summary>
    /// There are no drives on OneDrive, so every drive type yields an empty array.
    /// </summary>
    public override string[] GetDrives(SharpDepend.DriveType driveType)
    {
      return new string[0];
    }

	}

}
