/*
 * Shows albums and their files in a tree view and lets the user act on them. The core calls the
 * add, update and remove callbacks, and mAllTreeitems maps each SolutionFile to its TreeViewItem
 * so later callbacks can find the node. Each node's Tag holds its file. Two context menus, built
 * once in the constructor, are shared by all album nodes and all file nodes. Before a menu opens,
 * the clicked node's Tag is copied into the menu's Tag, and the menu-item handlers read it from
 * there. Double-clicking a song loads it, selecting an audio sample previews it, and file nodes
 * can be dragged out as copies.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Controls;
using ValraVo;
using ValraVo.ApplicationInterface;
using RaltaTo.Core;
using RaltaTo.Core.Album;
using RaltaTo.Core.Utils;
using System.Windows.Input;
using System.Windows;

using OblaTo.Classes;

namespace OblaTo.Controls
{
    /// <summary>
    /// Interaction logic for ZAlbumSolution.xaml
    /// </summary>
    public partial class ZAlbumSolution : UserControl, ISolutionsArchiveInterface, IPage
    {
        public string Image
        {
            get
            {
                return "Images/Icons/menu_album.png";
            }
        }
        private IValraVoApplication mApplication;

        /// <summary>
        /// Static copy set in Initialize and shared by all instances; the instance initialized last
        /// determines its value.
        /// </summary>
        public static IValraVoApplication InternalApplication { get; private set; }
        public ZAlbumSolution()
        {
            mAllTreeitems = new Dictionary<SolutionFile, TreeViewItem>();
            
            this.InitializeComponent();
            this.Name = "AlbumExplorer";

        

           
            // The menus are built before Initialize, but their handlers read the mApplication
            // field when clicked, not when built.
            InitializeAlbumContextMenu();
        }

        private void InitializeAlbumContextMenu()
        {
            
            SetupAlbumMenu();



            SetupSongMenu();
        }

       
        private void SetupAlbumMenu()
        {
             mAlbumContextMenu = new ContextMenu();
            var addSongMenu = new MenuItem();
            addSongMenu.Header = "Add song";
            // Starts disabled, so its click handler only runs once something enables it.
            addSongMenu.IsEnabled = false;
            addSongMenu.Click += (sender, arg)=>
            {



              // The album comes from the menu Tag that subitem_ContextMenuOpening set for the
              // right-clicked node.
              var album =  GetItem<AlbumSolutionFile>(sender);

                mApplication.Core.ZSController.ShowAddNewSongWindow(album);
            };
            mAlbumContextMenu.Items.Add(addSongMenu);

            var openFolderMenu = new MenuItem();
            openFolderMenu.Header = "Open folder in file explorer";
            openFolderMenu.Click += (sender, arg) =>
            {
                var solution = GetItem<AlbumSolutionFile>(sender);

                // Process.Start with a folder path opens that folder in the shell.
                Process.Start(solution.SolutionFolder);
            };
            mAlbumContextMenu.Items.Add(openFolderMenu);

            var propertiesMenu = new MenuItem();
            propertiesMenu.Header = "Properties";
            propertiesMenu.Click += (sender, arg) =>
            {
                var album = GetItem<AlbumSolutionFile>(sender);

                mApplication.Core.ZSController.ShowAlbumPropertiesWindow(album);
            };
            mAlbumContextMenu.Items.Add(propertiesMenu);
        }
        private void SetupSongMenu()
        {
            mSongContextMenu = new ContextMenu();
            var removeMenu = new MenuItem();
            removeMenu.Header = "Remove";
            removeMenu.Click += (sender, arg) =>
            {
                var item = GetItem<SolutionFile>(sender);
                mApplication.Core.RemoveAlbumFile(item);
                
            };
            mSongContextMenu.Items.Add(removeMenu);

            var songProperties = new MenuItem();
            songProperties.Header = "Properties";
            songProperties.Click += (sender, arg) =>
            {
            };
            mSongContextMenu.Items.Add(songProperties);
        }

        /// <summary>
        /// Works only after subitem_ContextMenuOpening has linked the item to its menu and filled
        /// the menu's Tag. A Tag of another type throws InvalidCastException.
        /// </summary>
        private static T GetItem<T>(object sender)
        {
            return (T)((MenuItem)sender).ContextMenu.Tag;
        }

        void subitem_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
           

            var item = (TreeViewItem)sender;
            // One menu serves many nodes, so the file of the node being opened is copied into the
            // menu's Tag each time. The handlers then act on that node.
            item.ContextMenu.Tag = item.Tag;
            // Each MenuItem gets the menu as its own ContextMenu, so GetItem can reach the Tag
            // from the clicked item.
            foreach (var menu in item.ContextMenu.Items)
            {
                (menu as MenuItem).ContextMenu = item.ContextMenu;
            }
        }
        private Dictionary<SolutionFile, TreeViewItem> mAllTreeitems;
        private TreeViewItem mSelectedSongNode;
        /// <summary>
        /// The font size the highlighted song node had before OnSelectSong enlarged it; it is
        /// restored on the next selection.
        /// </summary>
        private double mRememberFontSize;
        private ContextMenu mAlbumContextMenu;
        private ContextMenu mSongContextMenu;



        public void Initialize(IValraVoApplication application)
        {
            InternalApplication = this.mApplication = application;
            mApplication.Core.ZSController.HostApplication.SolutionsArchiveInterface = this;
            
        }

        private void foldersItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var targetItem = (TreeViewItem)foldersItem.SelectedItem;
            if (targetItem != null)
            {
                var file = (SolutionFile)targetItem.Tag;
                // Only Song files load. Double-clicking the song that is already current does not
                // reload it.
                if (file is Song)
                {
                    var song = (Song)file;
                    if (mApplication.Core.CurrentSong != song)
                    {
                        mApplication.Core.ZSController.LoadSong(song);
                    }
                }
            }
        }

        public void OnAddSolution(AlbumSolutionFile solution)
        {
            var mNewTreeItem = new TreeViewItem();
            mNewTreeItem.Header = solution.Filename;
 
            mNewTreeItem.Tag = solution;
            mNewTreeItem.FontWeight = FontWeights.Normal;
            this.foldersItem.Items.Add(mNewTreeItem);
            // Dictionary.Add throws if this solution is already mapped.
            mAllTreeitems.Add(solution, mNewTreeItem);

            mNewTreeItem.ContextMenu = mAlbumContextMenu;
            mNewTreeItem.ContextMenuOpening += subitem_ContextMenuOpening;


        }

        public void OnRemoveSolution(RaltaTo.Core.Album.AlbumSolutionFile solution)
        {
            // The indexer throws KeyNotFoundException for a solution that was never added.
            var mOldTreeItem = mAllTreeitems[solution];
            this.foldersItem.Items.Remove(mOldTreeItem);

            mOldTreeItem.ContextMenuOpening -= subitem_ContextMenuOpening;

            mAllTreeitems.Remove(solution);

        }

        public void OnAddItem(AlbumSolutionFile inSolution, SolutionFile file)
        {
            // The album must have been added through OnAddSolution first, or this lookup throws.
            var parent = mAllTreeitems[inSolution];


            var subitem = new TreeViewItem();
            subitem.Header = file.Label;
            subitem.Tag = file;
            subitem.FontWeight = FontWeights.Normal;
            parent.Items.Add(subitem);
            mAllTreeitems.Add(file, subitem);
            // This is only the initial tooltip. Item_ToolTipOpening reloads it from the file on
            // every opening, so later changes to the file's ToolTip show.
            subitem.ToolTip = file.ToolTip;
            subitem.ToolTipOpening += Item_ToolTipOpening;

            SetupDrag(subitem);

            subitem.ContextMenu = mSongContextMenu;
            subitem.ContextMenuOpening += subitem_ContextMenuOpening;

        }

        void Item_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            var targetItem = (TreeViewItem)sender;
            targetItem.ToolTip = (targetItem.Tag as SolutionFile).ToolTip;

        }

        public void OnUpdateItem(SolutionFile item)
        {

            // Only the header is refreshed here; the tooltip updates itself when it opens.
            mAllTreeitems[item].Header = item.Label;


        }

        public void OnRemoveItem(AlbumSolutionFile fromSolution, SolutionFile file)
        {

            // Detaches the handlers OnAddItem attached, then removes the node from its parent and
            // from the map.
            var item = mAllTreeitems[file];
            item.ToolTipOpening -= Item_ToolTipOpening;
            ((TreeViewItem)item.Parent).Items.Remove(item);
            item.ContextMenuOpening -= subitem_ContextMenuOpening;
            DisposeDrag(item);

            mAllTreeitems.Remove(file);
        }

        public void OnSelectSong(Song song)
        {
            // Restores the size and weight of the previously highlighted song.
            if (mSelectedSongNode != null)
            {
                mSelectedSongNode.FontSize = mRememberFontSize;
                mSelectedSongNode.FontWeight = FontWeights.Normal;
            }
            var item = mAllTreeitems[song];
            mSelectedSongNode = item;
            // For example, a node at size 12 has 12 remembered and is shown at 14 in extra bold;
            // the next selection sets it back to 12 and normal weight.
            mRememberFontSize = mSelectedSongNode.FontSize;
            mSelectedSongNode.FontSize = 14;
            mSelectedSongNode.FontWeight = FontWeights.ExtraBold;
            
            // Expands the parent album so the selected song is visible.
            if (item.Parent != null)
            {
                ((TreeViewItem)item.Parent).IsExpanded = true;
            }
            // Setting IsSelected raises SelectedItemChanged, which previews the file only if its
            // type is AudioSample.
            item.IsSelected = true;


        }
        public void OnFocus()
        {
        }

        public void OnUnfocus()
        {
        }

        private void foldersItem_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // NewValue is null when the selection is cleared.
            var targetItem = (TreeViewItem)e.NewValue;

            if (targetItem != null)
            {
                var file = (SolutionFile)targetItem.Tag;
                if (file != null)
                {
                    // Only files of type AudioSample are previewed when selected.
                    if (file.FileType == SolutionFileType.AudioSample)
                    {
                        mApplication.Core.ZSController.PreviewFileItem(file);
                    }
                }
            }

        }

        #region Drag and drop



        private void SetupDrag(TreeViewItem subitem)
        {
            subitem.MouseMove += subitem_MouseMove;
        }
        private void DisposeDrag(TreeViewItem subitem)
        {
            subitem.MouseMove -= subitem_MouseMove;

        }
        void subitem_MouseMove(object sender, MouseEventArgs e)
        {
            var item = sender as TreeViewItem;

            // The object cast makes this a reference comparison with null.
            if ((object)item != null &&
                     e.LeftButton == MouseButtonState.Pressed)
            {




                // A drag starts on any mouse move while the left button is held. DoDragDrop blocks
                // until the drop ends and carries the node's file as the data.
                DragDrop.DoDragDrop(item, item.Tag, DragDropEffects.Copy);
            }
        }
        #endregion


    }
}
