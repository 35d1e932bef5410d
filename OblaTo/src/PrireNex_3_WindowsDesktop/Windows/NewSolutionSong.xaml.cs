/*
 * A dialog that either creates an album or adds a song, with the mode taken from the parameter
 * given to OnShown. The controller fills the template and genre lists, the folder and the file
 * name through the On... callbacks. Picking a genre asks the controller to load it, and picking a
 * template shows its description. OK passes the name and path boxes to the controller's save call
 * for the current mode and then closes the window, while Cancel closes it without saving.
 */
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using Microsoft.Win32;
using ValraVo;
using ValraVo.WindowsManager;
using ValraVo.WindowsManager.Windows;
using RaltaTo.Core.Album;
using RaltaTo.Core.Utils;
using System;

namespace PrireNex_3_WindowsDesktop.Windows
{
    public partial class NewSolutionSong : UserControl, IWindowNewAlbumSong
    {
        private IValraVoApplication mApplication;
        private IWindowBase mWindow;
        private WindowNewAlbumSongAlternative mAlternative;

        public string Title
        {
            get { return "New album/song"; }
        }

        public NewSolutionSong()
        {
            InitializeComponent();

            Browse.Click += new RoutedEventHandler(Browse_Click);
            OK.Click += new RoutedEventHandler(OK_Click);
            Cancel.Click += Cancel_Click;
            SongTemplates.SelectedItemChanged += SongTemplates_SelectedItemChanged;
            SongGenres.SelectedItemChanged += SongGenres_SelectedItemChanged;
        }

        void SongGenres_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // A null or non-string selection, such as after the list is cleared, is ignored.
            var genre = SongGenres.SelectedItem as string;
            if (genre != null)
                mApplication.Core.ZSController.AddNewSongWindowLoadGenre(genre);
        }

        void SongTemplates_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            var template = SongTemplates.SelectedItem as Song;
            if (template != null)
                TemplateDesciption.Text = template.Description;
        }

        public void OnSetTemplates(IEnumerable<Song> songs)
        {
            // Items are appended to what the list already holds, and OnTemplateClear is what
            // empties it.
            foreach (var song in songs)
                SongTemplates.Items.Add(song);
        }

        public void OnTemplateClear()
        {
            SongTemplates.Items.Clear();
        }

        public void OnSetGenres(IEnumerable<string> genres)
        {
            foreach (var genre in genres)
                SongGenres.Items.Add(genre);
        }

        public void OnGenresClear()
        {
            SongGenres.Items.Clear();
        }

        public void Initialize(IValraVoApplication application, IWindowBase window)
        {
            mApplication = application;
            mWindow = window;
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // This is null when nothing is selected, and each case below treats null as "no
            // template".
            var template = (Song)SongTemplates.SelectedItem;

            switch (mAlternative)
            {
                // An album cannot start from a template, so a selected template returns here and
                // the window stays open.
                case WindowNewAlbumSongAlternative.NewAlbum:
                    if (template != null)
                        return;

                    string albumName = AlbumName.Text;
                    string albumPath = AlbumPath.Text;
                    // The path goes first and the name second.
                    mApplication.Core.ZSController.SaveNewAlbum(albumPath, albumName);
                    break;
                case WindowNewAlbumSongAlternative.AddSong:
                    // Without a template only the name is saved. With one, the path box also gives
                    // the destination folder.
                    if (template == null)
                    {
                        string songName = AlbumName.Text;
                        mApplication.Core.ZSController.SaveAddSong(songName);
                    }
                    else
                    {
                        string songName = AlbumName.Text;
                        string songDestinationPath = AlbumPath.Text;
                        mApplication.Core.ZSController.SaveAddSongFromTemplate(songDestinationPath, songName, template);
                        break;
                    }
                    break;
                default:
                    // Any other mode throws before Close, so the window stays open.
                    throw new NotSupportedException(mAlternative.ToString());
            }

            mWindow.Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            mWindow.Close();
        }

        private void Browse_Click(object sender, RoutedEventArgs e)
        {
            // Browsing does something only for a new album, and in AddSong mode the click does
            // nothing.
            switch (mAlternative)
            {
                case WindowNewAlbumSongAlternative.NewAlbum:
                    {
                        SaveFileDialog saveFileDialog = new SaveFileDialog();
                        saveFileDialog.Filter = "Album solution|*.zssln";

                        // ShowDialog returns a nullable bool, and only an explicit true fills the
                        // boxes, so a cancelled dialog leaves them unchanged.
                        if (saveFileDialog.ShowDialog() == true)
                        {
                            // The chosen full path is split into its folder, which goes to
                            // AlbumPath, and its file name, which goes to AlbumName.
                            string path = StringUtils.GetPathFromFullPath(saveFileDialog.FileName);
                            string filename = StringUtils.GetFilenameFromFullPath(saveFileDialog.FileName);

                            AlbumPath.Text = path;
                            AlbumName.Text = filename;
                        }
                    }
                    break;
                case WindowNewAlbumSongAlternative.AddSong:
                    {
                    }
                    break;
                default:
                    throw new NotSupportedException(mAlternative.ToString());
            }
        }


        public void OnShown(object parameter)
        {
            // An unboxing cast: the parameter must be a boxed WindowNewAlbumSongAlternative, and
            // anything else, including null, throws.
            mAlternative = (WindowNewAlbumSongAlternative)parameter;
        }
        
        /// <summary>
        /// Lets the controller preset the folder box, which Browse and typing can later overwrite.
        /// </summary>
        public void OnAlbumFolderSet(string path)
        {
            AlbumPath.Text = path;
        }

        public void OnFilenameSet(string filename)
        {
            AlbumName.Text = filename;
        }
    }
}
