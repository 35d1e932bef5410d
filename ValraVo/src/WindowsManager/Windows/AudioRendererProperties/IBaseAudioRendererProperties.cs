/*
 * Named audio renderer option that can be enabled and started on an album. It returns the rendered
 * audio and reports progress along the way.
 */
using System;
using SoundEngine3.AudioFile;
using RaltaTo.Core.Album;
using ValraVo.WindowsManager.Windows.Album;

namespace ValraVo.WindowsManager.Windows.AudioRendererProperties
{
    public interface IBaseAudioRendererProperties
    {
        String Name { get; }
        bool Enable { get; set; }
        AudioBase Start(
            AlbumSolutionFile album,
            BaseExporterController.RendererProgress progress);
    }
}
