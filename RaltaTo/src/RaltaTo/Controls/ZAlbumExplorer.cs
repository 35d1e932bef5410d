/*
 * Shows the albums archive as a tree inside a Grid, with solutions as top-level nodes and their
 * files beneath. The archive calls the On* methods once Initialize has registered this control as
 * its SolutionsArchiveInterface. A dictionary maps each solution and file to its node, so later
 * updates, removals and selections can find that node. Tapping a song asks the user whether to
 * open it and loads it on Yes, and any song load switches to the track area page. OnSelectSong
 * enlarges and bolds the current song's node and restores the previous one. UpdateIcon for
 * non-folder entries and OpenNow both read mApplication, so Initialize must run before them.
 */
using SharpDepend;
using static SharpDepend.Manager;
using SharpDepend.XamarinForms;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using RaltaTo.Core;
using RaltaTo.Core.Album;
using ValraVo;
using ValraVo.ApplicationInterface;
using RaltaTo.Classes;

namespace RaltaTo.Controls
{
	public class ZAlbumExplorer : Grid, ISolutionsArchiveInterface, IPage
	{
		private IValraVoApplication mApplication = null;
		/// <summary>
		/// Every On* callback looks nodes up here, so an unknown key throws KeyNotFoundException
		/// and adding the same solution or file twice throws ArgumentException.
		/// </summary>
		private Dictionary<SolutionFile, global::RaltaTo.Classes.Primitives.TreeViewItem> mAllTreeitems;
		private global::RaltaTo.Classes.Primitives.TreeViewItem mSelectedSongNode = null;
		/// <summary>
		/// The selected node's font size before it was enlarged, put back when another song is
		/// selected.
		/// </summary>
		private Double mRememberFontSize = 0;
		
		global::RaltaTo.Classes.Primitives.TreeView FoldersItem;
		
		public ZAlbumExplorer()
		{
			mAllTreeitems = new Dictionary<SolutionFile, global::RaltaTo.Classes.Primitives.TreeViewItem>();
			FoldersItem = new global::RaltaTo.Classes.Primitives.TreeView();
			this.Children.Add(FoldersItem);
		}

		public void OnAddSolution(AlbumSolutionFile solution)
		{
			global::RaltaTo.Classes.Primitives.TreeViewItem newItem = new global::RaltaTo.Classes.Primitives.TreeViewItem();
			newItem.Header = solution.Filename;
			newItem.Tag = solution;
			newItem.FontBold = false;
			FoldersItem.Add(newItem);
			mAllTreeitems.Add(solution, newItem);
			UpdateIcon(solution, newItem);
		}

		public void OnRemoveSolution(AlbumSolutionFile solution)
		{
			global::RaltaTo.Classes.Primitives.TreeViewItem findTreeItem = mAllTreeitems[solution];
			FoldersItem.Remove(findTreeItem);
			mAllTreeitems.Remove(solution);
		}

		public void OnAddItem(AlbumSolutionFile inSolution, SolutionFile file)
		{
			global::RaltaTo.Classes.Primitives.TreeViewItem getSolutionItem = mAllTreeitems[inSolution];
			global::RaltaTo.Classes.Primitives.TreeViewItem newItem = new global::RaltaTo.Classes.Primitives.TreeViewItem();
			newItem.Header = file.Filename;
			newItem.Tag = file;
			newItem.FontBold = false;
			// Only file nodes get the SelectSong tap handler; solution nodes are added without
			// one.
			getSolutionItem.Add(newItem, SelectSong);
			mAllTreeitems.Add(file, newItem);
			UpdateIcon(file, newItem);
		}
		
		private void SelectSong(global::RaltaTo.Classes.Primitives.TreeViewItem selected)
		{
			if (selected != null)
			{
				var file = (SolutionFile)selected.Tag;
				
				// Folders and other file types are ignored; only songs prompt to open.
				if (file is Song)
				{
					var theSong = file as Song;
					
					SharpDepend.Manager.DialogManager.Show("Do you want to open song '" + theSong.Filename + "'?", "Open song", DialogButtons.YesNo, DialogIcon.Help, OpenNow, theSong);
				}
			}
		}
		
		private void OpenNow(DialogButtonResult clickedButton, object parameter)
		{
			if (clickedButton == DialogButtonResult.Yes)
			{
				var song = parameter as Song;
				
				// Skips reloading when the chosen song is already the current one.
				if (mApplication.Core.CurrentSong != song)
				{
					mApplication.Core.ZSController.LoadSong(song);
				}
			}
		}

		public void OnUpdateItem(SolutionFile item)
		{
			mAllTreeitems[item].Header = item.Filename;
		}

		public void OnRemoveItem(AlbumSolutionFile fromSolution, SolutionFile file)
		{
			global::RaltaTo.Classes.Primitives.TreeViewItem val = mAllTreeitems[file];
			var parent = (global::RaltaTo.Classes.Primitives.TreeViewItem)val.Parent;

			if (parent != null)
			{
				parent.Remove(val);
			}
			mAllTreeitems.Remove(file);
		}
		
		public void OnSelectSong(Song song)
		{
			if (mSelectedSongNode != null)
			{
				mSelectedSongNode.FontSize = mRememberFontSize;
				mSelectedSongNode.FontBold = false;
			}
			
			var newItem = mAllTreeitems[song];
			
			mSelectedSongNode = newItem;
			// Stores the size before enlarging: a node at 12 shows 14 while selected and returns
			// to 12 when another song is chosen.
			mRememberFontSize = mSelectedSongNode.FontSize;
			
			mSelectedSongNode.FontSize = 14.0;
			mSelectedSongNode.FontBold = true;
			
			// Expands the parent node so the selected song is visible.
			if (newItem.Parent != null)
			{
				((global::RaltaTo.Classes.Primitives.TreeViewItem)newItem.Parent).IsExpanded = true;
			}
			
			newItem.IsSelected = true;
		}

		public string Name
		{
			get { return "AlbumExplorer"; }
		}

		public string Image
		{
			get { return "Images/Icons/menu_album.png"; }
		}

		public void Initialize(IValraVoApplication application)
		{
			mApplication = application;
			// Makes this control the receiver of the archive's add, remove and update callbacks.
			mApplication.Core.ZSController.HostApplication.SolutionsArchiveInterface = this;
			application.Core.ZSController.OnSongLoaded += ZSController_OnSongLoaded;
		}

		private void ZSController_OnSongLoaded()
		{
			// Runs after every song load, including loads not started from this tree.
			mApplication.HostWindow.ShowPage<ITrackAreaInterface>();
		}
		
		
		private void UpdateIcon(SolutionFile solutionFile, global::RaltaTo.Classes.Primitives.TreeViewItem item)
		{
			if (solutionFile.FileType == SolutionFileType.Folder)
			{
				item.Icon = XamarinFormsHelper.ResourceImage("Images/Icons/albumexp_folder.png");
			}
			else
			{
				// The core picks the icon from the file name with its extension.
				item.Icon = XamarinFormsHelper.ResourceImage(mApplication.Core.GetFileIcon(solutionFile.FilenameWithExtension));
			}
		}

		public void OnFocus()
		{
		}

		public void OnUnfocus()
		{
		}
	}
}
