/*
 * A tree-view dialog for choosing where to save a file on OneDrive. A caller fills the tree and
 * the login placeholder the same way as in the open dialog. Picking an item copies its path into
 * the text box and raises ItemClicked, and the user may edit that text. The Save button turns
 * whatever the box holds into a "./" path, passes it to OKClicked and closes the window.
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
    /// Interaction logic for zwindowsaveonedrive.xaml
    /// </summary>
    public partial class ZWindowSaveOnedrive : UserControl, IWindowSaveOnedrive, IWindowSaveOpenOnedrive, IWindowContent
    {
        public event Action<OnedriveItem> ItemClicked;
        public event Action<string> OKClicked;

        IValraVoApplication mApplication;
        IWindowBase mWindow;

        string mExtensions;

        public ZWindowSaveOnedrive()
        {
            InitializeComponent();
            treeView.SelectedItemChanged += TreeView_SelectedItemChanged;
        }

        void TreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (e.NewValue != null)
            {
                OnedriveItem item = (OnedriveItem)e.NewValue;
                // Copying the path into the box lets a selected item act as a starting name the
                // user can change before saving.
                textBox.Text = item.Path;
                ItemClicked(item);
            }
        }

        public string Title { get { return "Save on Onedrive"; } }

        public string Extensions { get { return mExtensions; } set { mExtensions = value; } }

        public void Initialize(IValraVoApplication application, IWindowBase window)
        {
            mApplication = application;
            mWindow = window;
        }

        public void OnAddFile(OnedriveItem file)
        {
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

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            // The path comes from the text box, not the tree, so an empty box gives just "./" and
            // "music/song.txt" gives "./music/song.txt".
            string path = "./" + textBox.Text;
            OKClicked(path);
            // Close follows OKClicked, so the window is still open while OKClicked handlers run;
            // Initialize must have set mWindow.
            mWindow.Close();
        }
    }
}
