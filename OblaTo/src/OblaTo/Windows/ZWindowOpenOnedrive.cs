/*
 * A tree-view picker for opening a file from OneDrive. A caller fills the tree through OnAddFile,
 * OnAddFolder and OnClearItems and places its login control with SetOnedriveControl. Each new
 * selection is reported through ItemClicked, and the Open button reports the selected item's path
 * through OKClicked and then closes the window. Extensions is only stored here.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ValraVo;
using ValraVo.Storage.FileSystemStorage.BuiltInPlugins;
using ValraVo.WindowsManager;
using ValraVo.WindowsManager.Windows;

namespace OblaTo.Windows
{
    /// <summary>
    /// Interaction logic for zwindowopenonedrive.xaml
    /// </summary>
    public partial class ZWindowOpenOnedrive : UserControl, IWindowOpenOnedrive, IWindowSaveOpenOnedrive, IWindowContent
    {
        public event Action<OnedriveItem> ItemClicked;
        public event Action<string> OKClicked;

        IValraVoApplication mApplication;
        IWindowBase mWindow;

        string mExtensions;

        public ZWindowOpenOnedrive()
        {
            InitializeComponent();
            treeView.SelectedItemChanged += TreeView_SelectedItemChanged;
        }

        void TreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (e.NewValue != null)
            {
                // A cleared selection (null NewValue) raises nothing; every tree item is expected
                // to be an OnedriveItem.
                ItemClicked(((OnedriveItem)e.NewValue));
            }
        }

        public string Title { get { return "Open from Onedrive"; } }

        public string Extensions { get { return mExtensions; } set { mExtensions = value; } }

        public void Initialize(IValraVoApplication application, IWindowBase window)
        {
            mApplication = application;
            mWindow = window;
        }

        public void OnAddFile(OnedriveItem file)
        {
            // Files and folders are both added at the top level of the tree.
            treeView.Items.Add(file);
        }

        public void OnAddFolder(OnedriveItem folder)
        {
            treeView.Items.Add(folder);
        }

        public void OnClearItems()
        {
            treeView.Items.Clear();
        }

        public void OnShown(object parameter)
        { }

        public void SetOnedriveControl(IOnedriveControl onedriveControl)
        {
            OneDriveLoginPlaceholder.Content = onedriveControl;
        }

        private void OpenButton_Click(object sender, RoutedEventArgs e)
        {
            // With nothing selected the click does nothing and the window stays open.
            if (treeView.SelectedItem != null)
            {
                OnedriveItem item = (OnedriveItem)treeView.SelectedItem;
                // A relative path is built from the item, for example Path "docs/a.txt" gives
                // "./docs/a.txt".
                string path = "./" + item.Path;
                // OKClicked runs before Close, so its handlers see the window still open; mWindow
                // must have been set by Initialize.
                OKClicked(path);
                mWindow.Close();
            }
        }

    }
}
