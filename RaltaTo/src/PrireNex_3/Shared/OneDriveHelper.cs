/*
 * Wraps a OneDrive connection to list, test, open, upload and create items under the app's approot
 * folder, reporting each outcome through a callback instead of a return value. Every operation
 * turns a slash or backslash relative path into an item path with one of the FixPath variants,
 * puts it on an approot item reference, then awaits the connection. Connection must be set before
 * any call; IsAuthorizated only reports whether it is. Path preparation in Exist, UploadFile,
 * CreateFile and CreateFolder runs outside any try block, so errors there reach the caller instead
 * of the callback.
 */
using System;
using System.Collections.Generic;
using System.IO;
using OneDrive;
using ValraVo.Storage.FileSystemStorage.BuiltInPlugins;

namespace RaltaTo.Shared
{
	internal class OnedriveHelper
	{
		private ODItem _sourceItem;
		private ODConnection _connection;
		private bool _selected;

		/// <summary>
		/// Exposed through ClientId and ClientSecret; nothing in this class uses them to connect.
		/// </summary>
		private string clientId;
		private string clientSecret;
		public OnedriveHelper(string clientId, string clientSecret)
		{
			this.clientId = clientId;
			this.clientSecret = clientSecret;
		}
		public ODConnection Connection
		{
			get { return _connection; }
			set
			{
				if (value == _connection)
					return;

				_connection = value;
			}
		}
		public bool IsAuthorizated
		{
			get { return Connection != null; }
		}
		public string ClientId { get { return clientId; } }

		public string ClientSecret { get { return clientSecret; } }
		/// <summary>
		/// Folder path with a colon before every slash, e.g. "./Songs\Drums" becomes
		/// "Songs/Drums/", then "Songs:/Drums:/", giving "/drive/special/approot:/Songs:/Drums:/";
		/// an empty path gives "/drive/special/approot:/".
		/// </summary>
		private string FixPath(string path)
		{
			if (path.Length > 0)
			{
				path = path.Replace('\\','/');
				if (!path.EndsWith("/"))
				{
					path += '/';
				}
				if(path.StartsWith("./"))
				{
					path = path.Substring(2);
				}
				path = path.Replace("/", ":/");
			}
			return "/drive/special/approot:/" + path;
		}
		/// <summary>
		/// Same steps as FixPath but joined after approot with "/" rather than ":/", e.g. "Songs/"
		/// gives "/drive/special/approot/Songs:/".
		/// </summary>
		private string FixPathForCreateFile(string path)
		{
			if (path.Length > 0)
			{
				path = path.Replace('\\', '/');
				if (!path.EndsWith("/"))
				{
					path += '/';
				}
				if (path.StartsWith("./"))
				{
					path = path.Substring(2);
				}
				path = path.Replace("/", ":/");
			}
			return "/drive/special/approot/" + path;
		}
		/// <summary>
		/// Produces the same output as FixPath.
		/// </summary>
		private string FixPathForCreateFileOnSubFolders(string path)
		{
			if (path.Length > 0)
			{
				path = path.Replace('\\', '/');
				if (!path.EndsWith("/"))
				{
					path += '/';
				}
				if (path.StartsWith("./"))
				{
					path = path.Substring(2);
				}
				path = path.Replace("/", ":/");
			}
			return "/drive/special/approot:/" + path;
		}

		/// <summary>
		/// Like FixPath without adding a trailing slash, so a file name stays last, e.g. "a/b.txt"
		/// gives "/drive/special/approot:/a:/b.txt".
		/// </summary>
		private string FixPathForOpen(string path)
		{
			if (path.Length > 0)
			{
				path = path.Replace('\\', '/');

				if (path.StartsWith("./"))
				{
					path = path.Substring(2);
				}
				path = path.Replace("/", ":/");
			}
			return "/drive/special/approot:/" + path;
		}

		/// <summary>
		/// Leaves slashes unchanged apart from stripping "./", e.g. "./x/y/z.wav" gives
		/// "/drive/special/approot:/x/y/z.wav".
		/// </summary>
		private string FixPathForOpenSubFolders(string path)
		{
			if (path.Length > 0)
			{
				path = path.Replace('\\', '/');

				if (path.StartsWith("./"))
				{
					path = path.Substring(2);
				}
			}
			return "/drive/special/approot:/" + path;
		}
		/// <summary>
		/// async void: errors from the service are passed to the callback with Success false and
		/// no files.
		/// Only items with File set are listed.
		/// </summary>
		public async void ListFiles(string onedrivePath, EventHandler<ListFilesResult> callback)
		{
			ListFilesResult result = new ListFilesResult();
			try
			{
				onedrivePath = FixPath(onedrivePath);
				var path = ODConnection.ItemReferenceForSpecialFolder("approot", onedrivePath, null);
				path.Path = onedrivePath;
				var list = await Connection.GetChildrenOfItemAsync(path, ChildrenRetrievalOptions.Default);

				List<string> files = new List<string>();
				foreach (var item in list.Collection)
				{
					if (item.File != null)
					{
						files.Add(item.Name);
					}
				}
				result.Files = files.ToArray();
			}
			catch (Exception e)
			{
				result.Files = new string[0];
				result.Error = e;
				result.Success = false;
			}
			callback(this, result);
		}
		/// <summary>
		/// Same flow as ListFiles but keeps items with Folder set, each name ending in "/".
		/// </summary>
		public async void ListFolders(string onedrivePath, EventHandler<ListFoldersResult> callback)
		{
			ListFoldersResult result = new ListFoldersResult();
			try
			{
				onedrivePath = FixPath(onedrivePath);
				var path = ODConnection.ItemReferenceForSpecialFolder("approot", onedrivePath, null);
				path.Path = onedrivePath;
				var list = await Connection.GetChildrenOfItemAsync(path, ChildrenRetrievalOptions.Default);

				List<string> files = new List<string>();
				foreach (var item in list.Collection)
				{
					if (item.Folder != null)
					{
						files.Add(item.Name + "/");
					}
				}
				result.Folders = files.ToArray();
			}
			catch (Exception e)
			{
				result.Folders = new string[0];
				result.Error = e;
				result.Success = false;
			}
			callback(this, result);
		}
		public async void OpenFile(string onedrivePath, EventHandler<OpenFileResult> callback)
		{
			try
			{
				// "a/b.wav" splits into two parts and gets colon separators; "./a/b.wav" splits
				// into three and keeps plain slashes. Backslashes are not counted, as the split
				// runs before they are replaced.
				if (onedrivePath.Split('/').Length > 2)
				{
					onedrivePath = FixPathForOpenSubFolders(onedrivePath);
				}
				else
				{
					onedrivePath = FixPathForOpen(onedrivePath);
				}
				var path = OneDrive.ODConnection.ItemReferenceForSpecialFolder("approot", onedrivePath, null);
				path.Path = onedrivePath;
				var item = await Connection.GetItemAsync(path, ItemRetrievalOptions.Default);

				// The download stream goes to the callback; nothing here disposes it.
				var content = await item.GetContentStreamAsync(Connection, StreamDownloadOptions.Default);
				OpenFileResult result = new OpenFileResult();
				result.FileStream = content;

				callback(this, result);
			}
			catch (Exception e)
			{
				OpenFileResult result = new OpenFileResult();
				result.Error = e;
				result.Success = false;
				callback(this, result);
			}
		}
		/// <summary>
		/// A failed lookup, including a missing item, reports Exist false, as does an item of the
		/// other kind.
		/// </summary>
		public async void Exist(string onedrivePath, bool isDirectory, EventHandler<ExistResult> callback)
		{
			if (onedrivePath.Split('/').Length > 2)
			{
				onedrivePath = FixPathForOpenSubFolders(onedrivePath);
			}
			else
			{
				onedrivePath = FixPathForOpen(onedrivePath);
			}
			var path = OneDrive.ODConnection.ItemReferenceForSpecialFolder("approot", onedrivePath, null);
			path.Path = onedrivePath;
			ExistResult callbackResult = new ExistResult();
			try
			{
				var item = await Connection.GetItemAsync(path, ItemRetrievalOptions.Default);
				if (isDirectory)
				{
					callbackResult.Exist = item.Folder != null;
				}
				else
				{
					callbackResult.Exist = item.File != null;

				}
			}
			catch(Exception)
			{
				callbackResult.Exist = false;
			}
			callback(this, callbackResult);
		}
		/// <summary>
		/// Splits at the last slash, e.g. "Songs/take.wav" gives folder "Songs/" and name
		/// "take.wav". Folders longer than two characters use the approot:/ form; shorter ones,
		/// including the empty root, use approot/.
		/// </summary>
		public async void UploadFile(Stream localFile, string onedrivePath, EventHandler<UploadFileResult> callback)
		{
			var onedriveNewPath = onedrivePath.Replace('\\', '/');
			var filename = onedriveNewPath.Substring(onedriveNewPath.LastIndexOf('/') + 1);
			var foldername = onedriveNewPath.Substring(0, onedriveNewPath.LastIndexOf('/') + 1);
			onedriveNewPath = FixPathForCreateFile(foldername);
			if (foldername.Length > 2)
			{
				onedriveNewPath = 
					FixPathForCreateFileOnSubFolders(foldername);
			}
			// The reference is built from the unconverted path, but its Path is then replaced with
			// the converted folder path.
			var path = OneDrive.ODConnection.ItemReferenceForSpecialFolder("approot", onedrivePath, null);
			path.Path = onedriveNewPath;

			var options = OneDrive.ItemUploadOptions.Default;
			// An existing file with the same name is replaced.
			options.NameConflict = OneDrive.NameConflictBehavior.Replace;
			// Rewinds the stream so the whole content is sent; the stream must be seekable. The
			// callback is called when the upload ends.
			var uploadResult = new UploadFileResult();
			try
			{
				localFile.Position = 0;
				var createdFile =
					await Connection.PutNewFileToParentItemAsync(path, filename, localFile, options);
				uploadResult.Success = true;
			}
			catch (Exception e)
			{
				uploadResult.Error = e;
				uploadResult.Success = false;
			}
			callback(this, uploadResult);
		}
		/// <summary>
		/// Makes no service call: it checks the folder reference, then hands back an OnedriveStream
		/// for the given path.
		/// </summary>
		public async void CreateFile(IOnedriveControl _this, string onedrivePath, EventHandler<CreateFileResult> callback)
		{
			var onedriveNewPath = onedrivePath.Replace('\\', '/');
			var foldernameFolder = onedriveNewPath.Substring(0, onedriveNewPath.LastIndexOf('/') + 1);
			onedriveNewPath = FixPathForCreateFile(foldernameFolder);
			var folderReference = OneDrive.ODConnection.ItemReferenceForSpecialFolder("approot", null, null);
			folderReference.Path = onedriveNewPath;
			// Without a drive id the exception is thrown and the callback is never called.
			if (!folderReference.IsValid(OneDrive.ItemReferenceRequiredField.DriveId))
			{
				throw new Exception();
			}

			var fileStream = new OnedriveStream(_this, onedrivePath);

			var result = new CreateFileResult();
			result.Success = true;
			result.FileStream = fileStream;
			callback(this, result);
		}
		/// <summary>
		/// Drops one trailing slash, then splits at the last slash: "Songs/Drums/" gives name
		/// "Drums" under "/drive/special/approot/Songs:/". An empty path throws on the index check.
		/// </summary>
		public async void CreateFolder(string onedrivePath, EventHandler<CreateFolderResult> callback)
		{
			onedrivePath = onedrivePath.Replace('\\', '/');

			if (onedrivePath[onedrivePath.Length - 1] == '/')
			{
				onedrivePath = onedrivePath.Substring(0, onedrivePath.Length - 1);
			}
			var onedriveNewPath = onedrivePath.Replace('\\', '/');
			var foldername = onedriveNewPath.Substring(onedriveNewPath.LastIndexOf('/') + 1);
			var foldernameFolder = onedriveNewPath.Substring(0, onedriveNewPath.LastIndexOf('/') + 1);
			onedriveNewPath = FixPathForCreateFile(foldernameFolder);
			var folderReference = OneDrive.ODConnection.ItemReferenceForSpecialFolder("approot", null, null);
			folderReference.Path = onedriveNewPath;
			if (!folderReference.IsValid(OneDrive.ItemReferenceRequiredField.DriveId))
			{
				throw new Exception();
			}
			try
			{
				// Service errors reach the callback with Success false; the returned folder item
				// is not used.
				var folderCreateResultTask = await Connection.CreateFolderAsync(folderReference, foldername);
			}
			catch (Exception e)
			{
				callback(this, new CreateFolderResult { Error = e, Success = false });
				return;
			}

			var result = new CreateFolderResult();
			result.Success = true;
			callback(this, result);
		}
	}
} 
