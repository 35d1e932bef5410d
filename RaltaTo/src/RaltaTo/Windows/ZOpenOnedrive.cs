/*
 * Wraps an OpenFileDialog for opening from OneDrive inside a grid. Initialize creates the dialog
 * with a .zssln filter, and OnAddFile and OnClearItems fill and empty its listing. When the dialog
 * finishes a file action, the path is raised through OKClicked, the window closes and the main
 * page's hamburger menu is hidden. SetOnedriveControl attaches or detaches a separate OneDrive
 * control view next to the dialog.
 */
using SoundEngine3.DspPlugins;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using RaltaTo.Classes;
using RaltaTo.Classes.Primitives;
using RaltaTo.Wrappers.Elements;
using ValraVo;
using ValraVo.Storage;
using ValraVo.Storage.FileSystemStorage;
using ValraVo.Storage.FileSystemStorage.BuiltInPlugins;
using ValraVo.WindowsManager;
using ValraVo.WindowsManager.Windows;
using PrireNex_3;

namespace RaltaTo.Windows
{
    class ZOpenOnedrive : Grid, IWindowOpenOnedrive, IWindowSaveOpenOnedrive
    {
        IValraVoApplication mApplication;
        IWindowBase mWindow;
        
        IOnedriveControl mLastOnedriveControl;

        OpenFileDialog dialog;

        public event Action<OnedriveItem> ItemClicked;
        public event Action<string> OKClicked;

        /// <summary>
        /// OKClicked is invoked without a check, so a handler must be attached before the dialog
        /// finishes. Subscribers get the path before the window closes. HostWindow must be a
        /// MainPage for the cast.
        /// </summary>
        private void Dialog_OnFileActionDone(string filePath)
        {
            OKClicked(filePath);
            mWindow.Close();
            ((MainPage)mApplication.HostWindow).HideHamburgerMenu();
        }

        public string Title
        {
            get
            {
                return "Open from Onedrive";
            }
        }

        /// <summary>
        /// Reads and writes the dialog's filter, so it works only after Initialize has created the
        /// dialog.
        /// </summary>
        public string Extensions
        {
            get
            {
                return dialog.Extensions;
            }
            set
            {
                dialog.Extensions = value;
            }
        }

        public void Initialize(IValraVoApplication application, IWindowBase window)
        {
            dialog = new OpenFileDialog(application, Title, "Album solution|*.zssln", "./", null);
            dialog.OnFileActionDone += Dialog_OnFileActionDone;
            Children.Add(dialog);

            mApplication = application;
            mWindow = window;
        }

        public void OnAddFile(OnedriveItem file)
        {
            dialog.AddFile(file.Path, file);
        }

        public void OnAddFolder(OnedriveItem folder)
        {
        }

        void PathClicked(TreeViewItem item)
        {
            OnedriveItem oneDriveItem = (OnedriveItem)item.Tag;
            ItemClicked(oneDriveItem);
        }
        
        public void OnClearItems()
        {
            dialog.Clear();
        }

        public void OnShown(object parameter)
        {

        }

        /// <summary>
        /// null removes the control attached last, if any; a non-null control is added as a child.
        /// Either value is remembered for the next null call.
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
