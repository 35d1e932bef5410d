/*
 * Shows the library's FileItem entries as a WPF tree and keeps that tree in step with the library
 * core through the ILibraryInterface callbacks. Initialize must run before anything else: it
 * stores the application, registers this control as the host's library interface and wires the
 * browse button. The add, remove and expand callbacks then build and update nodes, and
 * mAllTreeitems lets them find a node by its FileItem. Selecting a node flips its item's Expand
 * flag, and dragging a node with the left button held starts a copy drag that carries its
 * FileItem.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using ValraVo.ApplicationInterface;
using ValraVo;

using Directory = System.IO.Directory;

namespace OblaTo.Controls
{
    /// <summary>
    /// Interakční logika pro ZLibrary.xaml
    /// </summary>
    public partial class ZLibrary : UserControl, ILibraryInterface, IPage
    {
        /// <summary>
        /// Static copy of the application, so other code in the assembly can reach it without a
        /// reference to this control; it stays null until Initialize runs.
        /// </summary>
        internal static IValraVoApplication InternalApplication { get; private set; }



        private IValraVoApplication mApplication;

        /// <summary>
        /// Keys must be unique: OnAddItem uses Add, which throws on a duplicate FileItem, and the
        /// other callbacks index it directly, which throws for an item never added.
        /// </summary>
        private Dictionary<FileItem, TreeViewItem> mAllTreeitems;
        /// <summary>
        /// The node previewed most recently, so repeated Selected events for an unchanged selection
        /// don't preview it again.
        /// </summary>
        private TreeViewItem mLastSelected;

        public string Image { get { return "Images/Icons/menu_library.png"; } }

        public ZLibrary()
        {
            mAllTreeitems = new Dictionary<FileItem, TreeViewItem>();
            InitializeComponent();
            Name = "Library";
            foldersItem.SelectedItemChanged += foldersItem_SelectedItemChanged;
        }

        /// <summary>
        /// Attached to the Selected event of parent nodes; it reads the tree's current selection
        /// rather than the sender, so a child's selection bubbling up previews that child.
        /// </summary>
        private void FoldersItem_PreviewMouseDown(object sender, RoutedEventArgs e)
        {
            TreeViewItem it = ((TreeViewItem)foldersItem.SelectedItem);
            if (it != null && mLastSelected != it)
            {
                FileItem fi = it.Tag as FileItem;
                if (fi != null)
                {
                    mApplication.Core.ZSController.PreviewFileItem(fi);
                }
                // Updated even when the Tag is not a FileItem.
                mLastSelected = it;
            }
        }


        public void Initialize(IValraVoApplication application)
        {
            InternalApplication = mApplication = application;
            mApplication.Core.ZSController.HostApplication.LibraryInterface = this;
            BrowsePath.Click += BrowsePath_Click;
        }

        private void BrowsePath_Click(object sender, RoutedEventArgs e)
        {
            mApplication.Core.ZSController.ShowBrowseLibrary();
        }

        public void OnFocus()
        {

        }

        public void OnUnfocus()
        {

        }

        private void foldersItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
        }

        private void Search_Search(object sender, RoutedEventArgs e)
        {
            mApplication.Core.Library.Search(Search.Text);
        }

        private void foldersItem_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            TreeViewItem it = ((TreeViewItem)e.NewValue);
            if (it != null)
            {
                FileItem fi = it.Tag as FileItem;
                if (fi != null)
                {
                    // Only the item's flag changes here; the node's IsExpanded is set in
                    // OnItemExpandedChanged.
                    fi.Expand = !fi.Expand;
                }
            }
        }

        public void OnAddItem(FileItem file, FileItem inItem)
        {
            TreeViewItem subitem = new TreeViewItem();

            subitem.Header = file.Filename;
            subitem.Tag = file;
            subitem.FontWeight = FontWeights.Normal;
            SetupDrag(subitem);

            if (inItem != null)
            {
                // inItem must already have been added, otherwise this lookup throws
                // KeyNotFoundException.
                TreeViewItem respectiveTVitem = mAllTreeitems[inItem];
                // The parent's Selected event is subscribed once for each child added to it.
                respectiveTVitem.Selected += FoldersItem_PreviewMouseDown;
                respectiveTVitem.Items.Add(subitem);
            }
            else
            {
                foldersItem.Items.Add(subitem);
            }
            // The node is registered last, after it has been placed in the tree.
            mAllTreeitems.Add(file, subitem);
        }

        private void SetupDrag(TreeViewItem subitem)
        {
            subitem.MouseMove += subitem_MouseMove;
        }

        private void DisposeDrag(TreeViewItem subitem)
        {
            subitem.MouseMove -= subitem_MouseMove;
        }

        private void subitem_MouseMove(object sender, MouseEventArgs e)
        {
            var itemSItem = sender as TreeViewItem;
         
            if (itemSItem != null)
            {   
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    // The drag data is the node's FileItem Tag.
                    DragDrop.DoDragDrop(itemSItem as DependencyObject,
                                        itemSItem.Tag, DragDropEffects.Copy);
                }
            }
        }

        public void OnUpdateItem(FileItem file)
        {
            // nothing to do here so far
        }

        public void OnRemoveItem(FileItem file, FileItem fromItem)
        {
            // A null fromItem means the file is a top-level node, so it is looked up and removed
            // from the root collection.
            if (fromItem == null)
            {
                fromItem = file;
                TreeViewItem respectiveTVitem = mAllTreeitems[fromItem];
                foldersItem.Items.Remove(respectiveTVitem);
                mAllTreeitems.Remove(fromItem);

                DisposeDrag(respectiveTVitem);
            }
            else
            {
                TreeViewItem respectiveTVitem = mAllTreeitems[fromItem];
                // Only the parent's direct children are scanned, matching each node's Tag against
                // file.
                foreach (object it in respectiveTVitem.Items)
                {

                    if ((it as TreeViewItem).Tag.Equals(file))
                    {
                        respectiveTVitem.Items.Remove(it);
                        mAllTreeitems.Remove(file);
                        DisposeDrag(it as TreeViewItem);
                        // The loop stops right after removing, since the collection it enumerates
                        // has just changed.
                        break;
                    }
                }
            }
        }

        public void OnItemExpandedChanged(FileItem file, bool expanded)
        {
            // Throws KeyNotFoundException for a file that has no node.
            TreeViewItem respectiveTVitem = mAllTreeitems[file];
            respectiveTVitem.IsExpanded = expanded;
        }
        
        public void OnDownloadingDescriptions(string descriptions)
        {
            DownloadingDescriptions.Text = descriptions;
        }
    }
}
