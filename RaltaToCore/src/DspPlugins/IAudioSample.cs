/*
 * Contract for a sample player. It is bound to a ContentFile and a MixerChannel, loads and unloads
 * samples, takes a host context, exposes an AudioNotifier, and plays notes by key and velocity at
 * a frame offset.
 */
using SoundEngine3.AudioContent;
using SoundEngine3.AudioFile;
using RaltaTo.Core.Album;

namespace RaltaTo.Core.DspPlugins
{
    public interface IAudioSample
    {
        ContentFile FilePath { get; set; }
        MixerChannel MixerChannel { get; set; }
        bool IgnoreContentAttachement { get; set; }
        void LoadSampleUsed(AudioBase audio, ContentFile contentFile);
        AudioNotifier GetAudioNotifier();
        void InitializeHostContext(object hostContext);
        void LoadSample(ContentFile fileItem);
        void PressNote(byte noteKey, byte velocity, double deltaFrame);
        void UnloadSample();
    }
}
