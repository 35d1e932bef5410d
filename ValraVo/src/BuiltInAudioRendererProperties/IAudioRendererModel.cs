/*
 * Model that renders an album solution to audio and reports progress through the given
 * RendererProgress. It is set up with the application first.
 */
using SoundEngine3.AudioFile;
using RaltaTo.Core.Album;
using ValraVo.WindowsManager.Windows.Album;

namespace ValraVo.BuiltInAudioRendererProperties
{
    public interface IAudioRendererModel
    {
        AudioBase StartRender(AlbumSolutionFile album, BaseExporterController.RendererProgress progress);
        void Initialize(IValraVoApplication application);
    }
}
