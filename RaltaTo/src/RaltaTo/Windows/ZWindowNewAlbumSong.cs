/*
 * Dialog that either creates a new album or adds a song, depending on the alternative passed to
 * OnShown. The user types a name and may pick a song template from a list that OnSetTemplates
 * fills. Save reduces the name to a filename and hands it to ZSController, together with the
 * Albums document path and any chosen template, then closes the window. Initialize must run before
 * Save is pressed.
 */
using System;
using System.Collections.Generic;
using RaltaTo.Classes.Primitives;
using ValraVo;
using ValraVo.WindowsManager;
using ValraVo.WindowsManager.Windows;
using Xamarin.Forms;
using RaltaTo.Core.Album;
using RaltaTo.Core.Utils;
using RaltaTo.Core;
using RaltaTo.Classes;

namespace RaltaTo.Windows
{
    public class ZWindowNewAlbumSong : StackLayout, IWindowNewAlbumSong
    {
        public string Title
        {
            get { return "New album/song"; }
        }

        IValraVoApplication mApplication;
        IWindowBase mWindow;

        /// <summary>
        /// Holds the same songs that were added to SongTemplates; OnTemplateClear empties both.
        /// </summary>
        List<Song> mTemplates = new List<Song>();

        internal SimpleListBox SongTemplates = new SimpleListBox("Templates");
        internal ZEntry AlbumName = new ZEntry();
        internal ZButton OK = new ZButton();
        internal StackLayout Buttons = new StackLayout();
        WindowNewAlbumSongAlternative mAlternative;

        public ZWindowNewAlbumSong()
        {
            Children.Add(SongTemplates);

            #region Layouting

            // Ok
            OK.BackgroundColor = GlobalColors.GreenButtonColor;
            OK.HeightRequest = 64d.XSize();
            OK.SetXWidth(260);
            OK.Text = "Save";
            OK.Clicked += OK_Clicked;

            // Buttons
            Buttons.Orientation = StackOrientation.Horizontal;
            Buttons.SetXHeight(60);

            // Add buttons
            Children.Add(Buttons);

            // AlbumName
            AlbumName.Text = "New album.zssln";
            AlbumName.HorizontalOptions = LayoutOptions.FillAndExpand;
            Buttons.Children.Add(AlbumName);
            Buttons.Children.Add(OK);

            #endregion
        }

        private void OK_Clicked(object sender, EventArgs e)
        {
            Song song = (Song)SongTemplates.SelectedItem;
            // A null entry text is turned into an empty string before GetFilenameFromFullPath is
            // called.
            string filename = StringUtils.GetFilenameFromFullPath(this.AlbumName.Text == null ? string.Empty : AlbumName.Text);

            // Resolves the "Albums/" folder against the native document path provided by the
            // application.
            string albumPath = mApplication.GetNativeDocumentPath("Albums/");

            // Any other alternative saves nothing and goes straight to Close.
            switch (mAlternative)
            {
                case WindowNewAlbumSongAlternative.NewAlbum:
                    // A selected template is refused for albums. Returning here also skips Close,
                    // so the dialog stays open.
                    if (song != null) return;

                    mApplication.Core.ZSController.SaveNewAlbum(albumPath, filename);
                    break;

                case WindowNewAlbumSongAlternative.AddSong:
                    // Without a template the song is added by filename only. With a template, the
                    // album path and the song are passed as well.
                    if (song == null) mApplication.Core.ZSController.SaveAddSong(filename);
                    else mApplication.Core.ZSController.SaveAddSongFromTemplate(albumPath, filename, song);
                    break;
            }

            mWindow.Close();
        }

        public void OnAlbumFolderSet(string path)
        {

        }

        public void Initialize(IValraVoApplication application, IWindowBase window)
        {
            mApplication = application;
            mWindow = window;
        }

        public void OnGenresClear()
        {

        }

        public void OnSetGenres(IEnumerable<string> genres)
        {

        }

        public void OnSetTemplates(IEnumerable<Song> songs)
        {
            mTemplates.AddRange(songs);

            foreach (Song song in songs)
            {
                // The list item's value is the Song itself, which OK_Clicked casts back from
                // SelectedItem. The per-item callback does nothing.
                this.SongTemplates.Add(song.SongName, song, item =>
                {
                });
            }
        }

        public void OnShown(object parameter)
        {
            // The parameter must be a WindowNewAlbumSongAlternative value, because unboxing
            // anything else throws.
            mAlternative = (WindowNewAlbumSongAlternative)parameter;
        }

        public void OnTemplateClear()
        {
            mTemplates.Clear();
            SongTemplates.Clear();
        }

        public void OnFilenameSet(string filename)
        {
            // Replaces the default name set in the constructor.
            AlbumName.Text = filename;
        }
    }
}
