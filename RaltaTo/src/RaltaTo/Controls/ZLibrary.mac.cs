/*
 * Shows a library tree of FileItem entries that a host controller fills through OnAddItem,
 * OnRemoveItem and OnItemExpandedChanged, and lets the user place the selected entry on the
 * sequencer. mAllTreeitems maps each FileItem to its tree node, so callbacks that name only a
 * FileItem can find the node to nest under, remove or expand. Initialize must run before user
 * input, since the Insert, Browse and tree-selection handlers all reach the application through
 * mApplication. Icons load on a background thread and are applied later through the controller.
 */
using System;
using System.Collections.Generic;
using SoundEngine3.SequenceContent;
using ValraVo;
using RaltaTo.Classes;
using RaltaTo.Classes.Primitives;
using Xamarin.Forms;
using ValraVo.ApplicationInterface;
using static SharpDepend.Manager;

namespace RaltaTo.Controls
{
    public class ZLibrary : Grid, ILibraryInterface
    {
        #region - - - - - - Fields - - - - - -

        private IValraVoApplication mApplication = null;
        /// <summary>
        /// Each added file gets one entry here and removal drops it, so the indexer throws
        /// KeyNotFoundException for a file never added or already removed.
        /// </summary>
        private Dictionary<FileItem, Classes.Primitives.TreeViewItem> mAllTreeitems = new Dictionary<FileItem, Classes.Primitives.TreeViewItem>();

        internal Label DownloadingDescriptions;
        internal ZButton BrowsePath;
        internal ZButton InsertButton;
        internal TreeView FoldersItem;

        #endregion

        #region - - - - - - Constructor - - - - - -

        public ZLibrary()
        {
            InitializeComponent();
        }

        #endregion

        #region - - - - - - Methods - - - - - -

        #region - - - Initialize Component - - -

        /// <summary>
        /// Rows are 60 units for Browse and Insert side by side, 60 units for the download text,
        /// and a star row; the tree starts in row 1 and spans two rows, so it shares row 1 with the
        /// download label.
        /// </summary>
        private void InitializeComponent()
        {
            this.RowDefinitions.Add(new RowDefinition()
            {
                Height = new GridLength(60)
            });
            this.RowDefinitions.Add(new RowDefinition()
            {
                Height = new GridLength(60)
            });
            this.RowDefinitions.Add(new RowDefinition()
            {
                Height = new GridLength(50, GridUnitType.Star)
            });

            //Fill Top buttons
            Grid topButtons = new Grid();
            topButtons.ColumnDefinitions.Add(new ColumnDefinition());
            topButtons.ColumnDefinitions.Add(new ColumnDefinition());
            this.Children.Add(topButtons);

            BrowsePath = new ZButton() { Text = "Browse" };
            topButtons.Children.Add(BrowsePath);

            InsertButton = new ZButton() { Text = "Add selected item" };
            InsertButton.Clicked += new EventHandler(InsertButton_Clicked);
            Grid.SetColumn(InsertButton, 1);
            InsertButton.BackgroundColor = GlobalColors.GreenButtonColor;
            topButtons.Children.Add(InsertButton);

            //Downloading description label
            DownloadingDescriptions = new Label()
            {
            };
            Grid.SetRow(DownloadingDescriptions, 1);
            this.Children.Add(DownloadingDescriptions);

            //Library items tree view
            FoldersItem = new TreeView();
            Grid.SetRowSpan(FoldersItem, 2);
            Grid.SetRow(FoldersItem, 1);
            this.Children.Add(FoldersItem);
        }

        #endregion

        #region - - - Event Handlers - - -

        private void InsertButton_Clicked(object sender, EventArgs e)
        {
            var selected = FoldersItem.SelectedItem;

            if (selected != null)
            {
                try
                {
                    object selectedObject = selected.Tag;

                    Pattern selectedPattern = null;
                    // A Track tag gets its pattern from the DSP side and a FileItem tag from the
                    // file; any other tag returns at once, which also skips the page switch below.
                    if (selectedObject is Track)
                        selectedPattern = mApplication.Core.ZSController.GetAudioPatternFromDsp(selectedObject as Track);
                    else if (selectedObject is FileItem)
                        selectedPattern = mApplication.Core.ZSController.GetAudioPatternFrom(selectedObject as FileItem);
                    else return;

                    if (selectedPattern != null)
                    {
                        // The new reference starts at bar 0 and lasts one bar, on the index the
                        // sequencer reports as its last empty track, narrowed to short.
                        double barIndex = 0;
                        double barLength = mApplication.Core.SoundEngine.Sequencer.BarLength;
                        short trackIndex = (short)mApplication.Core.SoundEngine.Sequencer.GetLastEmptyTrackIndex();

                        mApplication.Core.ZSController.CreateReferenceAndSelectIt(selectedPattern, barIndex, barLength, trackIndex);
                    }
                }
                catch (Exception ex) { }

                // This sits outside the try, so the page switch also happens when no pattern was
                // found or creating the reference threw.
                mApplication.HostWindow.ShowPage<ITrackAreaInterface>();
            }
        }

        #endregion

        #endregion
        #region - - - - - - Inherited Methods - - - - - -

        #region - - ILibraryInterface - -

        /// <summary>
        /// The node nests under the node already registered for inItem, or at the tree root when
        /// inItem is null, so a parent must be added before its children.
        /// </summary>
        public void OnAddItem(FileItem file, FileItem inItem)
        {
            var item = new Classes.Primitives.TreeViewItem();
            item.Header = file.Filename;
            item.Tag = file;

            if (inItem != null)
            {
                mAllTreeitems[inItem].Add(item, SelectedItem);
            }
            else
            {
                FoldersItem.Add(item, SelectedItem);
            }

            mAllTreeitems.Add(file, item);

            UpdateIcon(file, item);
        }

        /// <summary>
        /// Selection callback given to every node: a folder flips its FileItem.Expand flag, and any
        /// other file is previewed through the controller.
        /// </summary>
        private void SelectedItem(Classes.Primitives.TreeViewItem item)
        {
            Classes.Primitives.TreeViewItem selected = item;
            if (selected != null)
            {
                FileItem fileItem = (FileItem)selected.Tag;
                if (fileItem != null)
                {
                    if (fileItem.IsFolder)
                    {
                        fileItem.Expand = !fileItem.Expand;
                    }
                    else
                    {
                        mApplication.Core.ZSController.PreviewFileItem(fileItem);
                    }
                }
            }
        }

        public void OnUpdateItem(FileItem file)
        {
        }

        /// <summary>
        /// A null parent means the file is a root node, so its own node is taken off the tree root;
        /// otherwise the parent's children are searched for the first node whose FileItem path
        /// equals the file's path.
        /// </summary>
        public void OnRemoveItem(FileItem file, FileItem fromItem)
        {
            if (fromItem == null)
            {
                fromItem = file;

                var removed = mAllTreeitems[fromItem];
                FoldersItem.Remove(removed);
                mAllTreeitems.Remove(fromItem);
            }
            else
            {
                var fromtreeItem = mAllTreeitems[fromItem];
                foreach (Classes.Primitives.TreeViewItem item in fromtreeItem)
                {
                    if ((item.Tag as FileItem).Path.Equals(file.Path))
                    {
                        fromtreeItem.Remove(item);
                        mAllTreeitems.Remove(file);

                        // Returning right after the removal also stops enumerating the child
                        // collection that was just changed.
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Copies the expanded state onto the file's node; the file must already be registered.
        /// </summary>
        public void OnItemExpandedChanged(FileItem file, bool expanded)
        {
            var item = mAllTreeitems[file];
            item.IsExpanded = expanded;
        }

        public string Name
        {
            get { return "Library"; }
        }

        public string Image
        {
            get { return "Images/Icons/menu_library.png"; }
        }

        public void Initialize(IValraVoApplication application)
        {
            mApplication = application;
            mApplication.Core.ZSController.HostApplication.LibraryInterface = this;

            // Browse is wired here rather than in the constructor, so it can only fire once
            // mApplication is set.
            BrowsePath.Clicked += new EventHandler(BrowsePath_Click);
        }

        #endregion

        #region IRaltatoMainInterface Methods

        /// <summary>
        /// The icon path lookup and ImageSource creation run on a separate thread; only the Icon
        /// assignment is passed to the controller's InvokeLater, and a null icon leaves the node
        /// unchanged.
        /// </summary>
        private void UpdateIcon(FileItem solutionFile, Classes.Primitives.TreeViewItem item)
        {
            ThreadManager.RunThread("Load ZLibrary icon", new Action(() => {
                ImageSource icon = XamarinFormsHelper.ResourceImage(mApplication.Core.GetFileIcon(solutionFile));
                if (icon != null)
                {
                    mApplication.Core.ZSController.InvokeLater(new Action(() =>
                    {
                        item.Icon = icon;
                    }));
                }
            }));        
        }

        private void BrowsePath_Click(object sender, EventArgs e)
        {
            mApplication.Core.ZSController.ShowBrowseLibrary();
        }

        public void OnFocus()
        {

        }

        public void OnUnfocus()
        {

        }

        #endregion

        #region IDownloadManager Methods

        /// <summary>
        /// Replaces the status text rather than appending to it.
        /// </summary>
        public void OnDownloadingDescriptions(string descriptions)
        {
            DownloadingDescriptions.Text = descriptions;
        }

        #endregion

        #endregion
    }
}
