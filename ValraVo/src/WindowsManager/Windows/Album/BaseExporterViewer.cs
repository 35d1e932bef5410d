/*
 * Exporter view bound to a BaseExporterController. It is set up with its album properties window
 * and album, then told when rendering starts, how each song is progressing, and when audio formats
 * are added with their settings.
 */
using System;
using System.Collections.Generic;
using RaltaTo.Core.Album;
using RaltaTo.Core.DspHost;
using RaltaTo.Core.Utils;

namespace ValraVo.WindowsManager.Windows.Album
{
    public interface BaseExporterViewer
        : IViewer<BaseExporterController>
    {
        String Name { get; }

        void OnSetAlbum(AlbumSolutionFile album);
        void Initialize(IAlbumPropertiesContainerWindow window);
        void OnStartRender();
        void OnRenderProgress(Song song, ProgressState state, double percent);
        void OnAudioDescriptionAdded(String header,
            SoundEngine3.AudioFile.AudioFileDescription audioFilDesc,
            IEnumerable<IParameterControl> settings);
    }
}
