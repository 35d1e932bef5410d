/*
 * A save dialog for OneDrive. Initialize builds a SaveFileDialog filtered to .zssln solution
 * files, starting at "./", and places it in the grid. OnAddFile and OnClearItems then fill and
 * empty it. When the dialog reports a chosen path, OKClicked receives that path, the window closes
 * and the host's hamburger menu is hidden. Extensions and the item methods work on the dialog, so
 * they need Initialize first.
 */
using System;
using System.Collections.Generic;
using ValraVo;
using ValraVo.WindowsManager;
using ValraVo.Storage;
using ValraVo.WindowsManager.Windows;
using Xamarin.Forms;
using ValraVo.Storage.FileSystemStorage.BuiltInPlugins;
using RaltaTo.Wrappers.Elements;
using PrireNex_3;

namespace RaltaTo.Windows
{
    class ZSaveOnedrive : Grid, IWindowSaveOnedrive
    {
        IValraVoApplication mApplication;
        IWindowBase mWindow;
        IOnedriveControl mLastOnedriveControl;
        SaveFileDialog dialog;
        public event Action<OnedriveItem> ItemClicked;
        public event Action<string> OKClicked;

        public string Title => "Save on Onedrive";

        public string Extensions {
            get
            {
                return dialog.Extensions;
            }
            set
            {
                dialog.Extensions = value;
            }
        }

        private void Dialog_OnFileActionDone(string filePath)
        {
            // Subscribers get the path before the window closes. OKClicked must have a subscriber
            // by the time a file is chosen.
            OKClicked(filePath);
            mWindow.Close();
            (mApplication.HostWindow as MainPage).HideHamburgerMenu();
        }

        public void Initialize(IValraVoApplication application, IWindowBase window)
        {
            dialog = new SaveFileDialog(application, Title
                , "Album solution|*.zssln"
                , "./"
                , null);
            dialog.OnFileActionDone += Dialog_OnFileActionDone;
            Children.Add(dialog);
            mApplication = application;
            mWindow = window;
        }

        public void OnAddFile(OnedriveItem file)
        {
            dialog.AddFile(file.Path, file);
        }

        /// <summary>
        /// Folders get no entry, so only files ever reach the dialog.
        /// </summary>
        public void OnAddFolder(OnedriveItem folder)
        {
        }

        public void OnClearItems()
        {
            dialog.Clear();
        }

        public void OnShown(object parameter)
        {
        }

        /// <summary>
        /// Only one control is tracked at a time. A non-null control is added next to the dialog,
        /// and null removes the one last tracked. For example, passing control A and then null adds
        /// A and then removes it.
        /// </summary>
        public void SetOnedriveControl(IOnedriveControl onedriveControl)
        {
            if (onedriveControl == null)
            {
                if (mLastOnedriveControl != null)
                {
                    Children.Remove(mLastOnedriveControl as View);
                }
            }
            else
            {
                Children.Add(onedriveControl as View);
            }
            mLastOnedriveControl = onedriveControl;
        }
    }
}
