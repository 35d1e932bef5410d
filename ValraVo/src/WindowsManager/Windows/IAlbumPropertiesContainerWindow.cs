/*
 * Album properties window that is given the exporter views to list and told which song is
 * selected.
 */
using System.Collections.Generic;
using RaltaTo.Core.Album;
using RaltaTo.Core.Utils;
using ValraVo.WindowsManager.Windows.Album;

namespace ValraVo.WindowsManager.Windows
{
    public interface IAlbumPropertiesContainerWindow
        : IWindowContent
        , IViewer<AlbumPropertiesContainerWindow>
    {
        void OnSetAlbumPropertiesTypes(
            IEnumerable<BaseExporterViewer> albumPropertiesList);
        void OnSelectedSong(Song song);
    }
}
