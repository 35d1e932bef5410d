/*
 * Provides simple file and folder pickers built from Xamarin.Forms views. FileDialog is an
 * abstract ContentView. It lays out a filename entry, a file list and a button row with an
 * extension picker, and it fills the list from an optional file system at the resolved path.
 * OpenFileDialog and SaveFileDialog each add one button that joins mPath with the entry text and
 * raises OnFileActionDone. OpenFolderDialog is a separate ContentPage that lists folders and
 * enables Open only after a folder is tapped.
 */
namespace RaltaTo.Wrappers.Elements
{
    using global::RaltaTo.Core.Utils;
    using global::ValraVo;
    using System;
    using System.Linq;
    using Xamarin.Forms;
    using RaltaTo.Classes;
    using RaltaTo.Classes.Primitives;

    abstract class FileDialog : ContentView
    {
        ValraVo.IValraVoApplication mApplication;
        public event Action<string> OnFileActionDone;
        public string Title { get; private set; }
        private string defaultPath;
        string mExtensions;

        public string Extensions
        {
            get
            {
                return mExtensions;
            }
            // Expects "description|pattern" pairs, each shown as "description (pattern)". For
            // example, "Wave|*.wav" gives "Wave (*.wav)". A trailing unpaired part is dropped, and
            // null throws on Split. Items are cleared first, so setting it again does not
            // duplicate entries; the first is selected again, as clearing drops the selection.
            set
            {
                mExtensions = value;
                ExtensionsPicker.Items.Clear();
                string[] parts = value.Split('|');
                for (int i = 0; i < parts.Length - 1; i += 2)
                {
                    if (i%2==0)
                    {
                        string text = parts[i] + " (" + parts[i + 1] + ")";
                        ExtensionsPicker.Items.Add(text);
                    }
                }
                ExtensionsPicker.SelectedIndex = 0;
            }
        }

        protected ZEntry CurrentFile = new ZEntry();
        protected SimpleListBox mFiles = new SimpleListBox("Files");
        protected StackLayout Buttons = new StackLayout();
        protected ZPicker ExtensionsPicker = new ZPicker();
        internal string mPath;
        /// <summary>
        /// If the last segment of defaultPath contains a dot, it is taken as a file name. The name
        /// goes into the entry, and mPath becomes the containing path with a trailing "/".
        /// Otherwise the whole defaultPath is the folder.
        /// </summary>
        public FileDialog(ValraVo.IValraVoApplication application, string title, string extensions, string defaultPath, SharpDepend.IFileManagerManager fileSystem)
        {
            if (application == null)
            {
                throw new ArgumentNullException("application");
            }
            mApplication = application;

            string defaultName = defaultPath.GetFilenameOrFolderNameFromFullPath();

            string path = null;

            // The Length > 1 check keeps a lone "." from being treated as a file name.
            if (defaultName.Contains(".") && defaultName.Length > 1)
            {
                path = defaultPath.GetPathFromFullPath() + "/";
                this.CurrentFile.Text = defaultName;
            }
            else
            {
                // The buttons concatenate mPath and the entry text with no separator. Here the
                // path is kept exactly as given, so it forms a full path only if it already ends
                // with a separator.
                path = defaultPath;
            }

            this.Title = title;
            this.Extensions = extensions;
            this.defaultPath = path;
            mPath = path;

            var root = new StackLayout();

            Content = root;

            var label = new ZLabel();
            label.Text = "Filename";
            root.Children.Add(label);
            Grid.SetRow(CurrentFile, 0);
            CurrentFile.SetXHeight(60);
            root.Children.Add(CurrentFile);

            mFiles.VerticalOptions = LayoutOptions.FillAndExpand;
            Grid.SetRow(mFiles, 1);
            root.Children.Add(mFiles);

            Buttons.Orientation = StackOrientation.Horizontal;
            Buttons.SetXHeight(60);
            Grid.SetRow(Buttons, 2);
            root.Children.Add(Buttons);

            ExtensionsPicker.HorizontalOptions = LayoutOptions.FillAndExpand;
            Buttons.Children.Add(ExtensionsPicker);

            this.Extensions = extensions;
            ExtensionsPicker.SelectedIndex = 0;

            // With a null file system the list starts empty. AddFile can still fill it later.
            if (fileSystem != null)
            {
                var files = fileSystem.ListFiles(path);

                foreach (var file in files)
                {
                    AddFile(file, file);
                }
            }
        }

        /// <summary>
        /// The icon comes from the application core based on the file name. Tapping the item puts
        /// only the name, passed through OnFileTextBoxSet, into the entry. The full path stays with
        /// the item.
        /// </summary>
        public void AddFile(string file, object tag)
        {
            var store = new CommandStore(file, tag);
            string filename = file.GetFilenameOrFolderNameFromFullPath();
            ListBoxItem item = new ListBoxItem(XamarinFormsHelper.ResourceImage(mApplication.Core.GetFileIcon(filename)), filename, file);
            mFiles.Add(item, store, (item2) =>
            {
                var current = (CommandStore)item2;
                string f = filename.GetFilenameOrFolderNameFromFullPath();
                this.CurrentFile.Text = OnFileTextBoxSet(f);
            });
        }

        public void Clear()
        {
            mFiles.Clear();
        }

        /// <summary>
        /// By default the tapped name is used unchanged. SaveFileDialog overrides this.
        /// </summary>
        protected virtual string OnFileTextBoxSet(string filename)
        {
            return filename;
        }

        /// <summary>
        /// Without subscribers this does nothing, so the dialog gives no result.
        /// </summary>
        protected void RaiseOnActionDone(string path)
        {
            if (this.OnFileActionDone != null)
            {
                this.OnFileActionDone(path);
            }
        }
    }

    class OpenFileDialog : FileDialog
    {
        internal ZButton mOpen = new ZButton();

        public OpenFileDialog(ValraVo.IValraVoApplication application, string title, string extensions, string defaultPath, SharpDepend.IFileManagerManager fileSystem) : base(application, title, extensions, defaultPath, fileSystem)
        {
            mOpen.Text = "Open file";
            mOpen.Clicked += MOpen_Clicked;
            mOpen.ZBackgroundColor = GlobalColors.GreenButtonColor;
            mOpen.SetXWidth(200);
            Buttons.Children.Add(mOpen);
        }

        /// <summary>
        /// The result is mPath plus whatever the entry holds. Text typed by the user is used as is.
        /// </summary>
        private void MOpen_Clicked(object sender, EventArgs e)
        {
            string fullPath = mPath + CurrentFile.Text;
            RaiseOnActionDone(fullPath);
        }
    }

    class SaveFileDialog : FileDialog
    {
        internal ZButton mSave = new ZButton();
        public SaveFileDialog(ValraVo.IValraVoApplication application, string title, string extensions, string defaultPath, SharpDepend.IFileManagerManager fileSystem) : base(application, title, extensions, defaultPath, fileSystem)
        {
            mSave.Text = "Save file";
            mSave.Clicked += MSave_Clicked;
            mSave.ZBackgroundColor = GlobalColors.GreenButtonColor;
            mSave.SetXWidth(200);
            Buttons.Children.Add(mSave);
        }

        /// <summary>
        /// The extension is taken from the selected picker text. For "Wave (*.wav)", the last '.'
        /// starts ".wav" and the last ')' ends it, so Substring gives ".wav". It is appended only
        /// when missing: "song" becomes mPath + "song.wav", and "song.wav" is left unchanged.
        /// </summary>
        private void MSave_Clicked(object sender, EventArgs e)
        {
            string fullPath = mPath + CurrentFile.Text;
            string extensionAtPath = ExtensionsPicker.Items[ExtensionsPicker.SelectedIndex];

            int start = extensionAtPath.LastIndexOf('.');
            int end = extensionAtPath.LastIndexOf(')');
            extensionAtPath = extensionAtPath.Substring(start, end - start);

            if (!fullPath.EndsWith(extensionAtPath))
            {
                fullPath += extensionAtPath;
            }

            RaiseOnActionDone(fullPath);
        }        

        /// <summary>
        /// A tapped file's name passes through GetFilenameFromFullPath before it is placed in the
        /// entry.
        /// </summary>
        protected override string OnFileTextBoxSet(string filename)
        {
            return filename.GetFilenameFromFullPath();
        }

    }

    /// <summary>
    /// Unlike the file dialogs, this is a ContentPage and does not derive from FileDialog. It keeps
    /// its own list, path and result event.
    /// </summary>
    class OpenFolderDialog : ContentPage
    {
        public event Action<string> OnFileActionDone;

        private string defaultPath;
        internal string mPath;
        protected SimpleListBox mFiles = new SimpleListBox("Folders");
        protected ZButton Open = new ZButton();
        public OpenFolderDialog(string title, string defaultPath, SharpDepend.IFileManagerManager fileSystem)
        {
            this.Title = title;


            this.defaultPath = defaultPath;

            mPath = defaultPath;

            var grid = new Grid();
            grid.BackgroundColor = Color.Black;

            // The list fills the proportional first row. The Open button sits in a fixed, scaled
            // row of 80.
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(80, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition() { Height = 80d.XSize() });
            Content = grid;

            Grid.SetRow(mFiles, 0);
            grid.Children.Add(mFiles);

            Grid.SetRow(Open, 1);
            Open.ZBackgroundColor = GlobalColors.GreenButtonColor;
            Open.Text = "Open";
            Open.IsEnabled = false;
            Open.Clicked += Open_Clicked;
            Open.SetXWidth(200);
            grid.Children.Add(Open);

            if (fileSystem != null)
            {
                var files = fileSystem.ListFolders(defaultPath);

                foreach (var file in files)
                {
                    AddFolder(file, file);
                }
            }
        }

        /// <summary>
        /// Every folder gets the same folder icon. Tapping one sets mPath to that folder's full
        /// path and enables Open with the folder's name in its caption.
        /// </summary>
        public void AddFolder(string file, object tag)
        {
            var store = new CommandStore(file, tag);
            string filename = file.GetFilenameOrFolderNameFromFullPath();
            ListBoxItem item = new ListBoxItem(XamarinFormsHelper.ResourceImage("Images/Icons/albumexp_folder.png"), filename, file);
            mFiles.Add(item, store, (item2) =>
            {
                var current = (CommandStore)item2;
                mPath = file;
                Open.Text = "Open " + file.GetFilenameOrFolderNameFromFullPath();
                Open.IsEnabled = true;
            });

        }

        /// <summary>
        /// Open starts disabled, so this only ever reports a folder that was tapped.
        /// </summary>
        private void Open_Clicked(object sender, EventArgs e)
        {
            RaiseOnActionDone(mPath);
        }

        protected void RaiseOnActionDone(string path)
        {
            if (this.OnFileActionDone != null)
            {
                this.OnFileActionDone(path);
            }
        }        
    }
}
