/*
 * New album or song window that is given templates and genres, each of which can be cleared, plus
 * the album folder and file name.
 */
using System;
using System.Collections.Generic;
using RaltaTo.Core.Album;

namespace ValraVo.WindowsManager.Windows
{
    public interface IWindowNewAlbumSong : IWindowContent
    {
        void OnSetTemplates(IEnumerable<Song> songs);
        void OnTemplateClear();

        void OnSetGenres(IEnumerable<String> genres);
        void OnGenresClear();

        void OnAlbumFolderSet(String path);
        void OnFilenameSet(String filename);
    }
}
