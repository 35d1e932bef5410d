/*
 * Wraps an IOnedriveControl so it can sit in a Xamarin.Forms layout. The constructor hands the
 * same instance to the NativeView base as its NativeControl. Every interface member forwards
 * straight to that instance, with results delivered only through the callbacks the caller
 * supplies. The wrapper keeps no state of its own.
 */
using SharpDepend.XamarinForms.Controls;
using System;
using System.IO;
using Xamarin.Forms;
using ValraVo.Storage.FileSystemStorage.BuiltInPlugins;

namespace RaltaTo.Wrappers
{
    class OnedriverControl : NativeView, IOnedriveControl
    {
        /// <summary>
        /// The same object as NativeControl, kept typed so calls forward without casts.
        /// </summary>
        IOnedriveControl mOnedriveControl;
       
        public OnedriverControl(IOnedriveControl onedriveControl)
        {
            mOnedriveControl = onedriveControl;
            NativeControl = onedriveControl;
        }

        public bool IsAuthorizated
        {
            get { return mOnedriveControl.IsAuthorizated; }
        }

        /// <summary>
        /// Handlers are stored on the inner control, not on this wrapper, so removal must go
        /// through the same instance.
        /// </summary>
        public event EventHandler OnConnected
        {
            add { mOnedriveControl.OnConnected += value; }
            remove { mOnedriveControl.OnConnected -= value; }
        }

        public void CreateFile(string onedrivePath, EventHandler<CreateFileResult> callback)
        {
            mOnedriveControl.CreateFile(onedrivePath, callback);
            
        }

        public void CreateFolder(string onedrivePath, EventHandler<CreateFolderResult> callback)
        {
            mOnedriveControl.CreateFolder(onedrivePath, callback);
            
        }

        public void Exist(string path, bool isDirectory, EventHandler<ExistResult> callback)
        {
            mOnedriveControl.Exist(path, isDirectory, callback);
            
        }

        public void ListFiles(string onedrivePath, EventHandler<ListFilesResult> callback)
        {
            mOnedriveControl.ListFiles(onedrivePath, callback);
            
        }

        public void ListFolders(string onedrivePath, EventHandler<ListFoldersResult> callback)
        {
            mOnedriveControl.ListFolders(onedrivePath, callback);
        }

        public void OpenFile(string onedrivePath, EventHandler<OpenFileResult> callback)
        {
            mOnedriveControl.OpenFile(onedrivePath, callback);
        }

        /// <summary>
        /// The stream is passed on as is; this wrapper neither positions nor disposes it.
        /// </summary>
        public void UploadFile(Stream localFile, string onedrivePath, EventHandler<UploadFileResult> callback)
        {
            mOnedriveControl.UploadFile(localFile, onedrivePath, callback);
        }
    }
}
