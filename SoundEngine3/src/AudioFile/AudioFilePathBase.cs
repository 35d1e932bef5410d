/*
 * Adds stream loading and creation to AudioBase: Load runs the format's OnLoad decoder and then,
 * if no loop end has been set, makes the whole sample the loop.
 */
using System.IO;

namespace SoundEngine3.AudioFile
{
    public abstract class AudioFilePathBase: AudioBase
    {
        public string FilePath
        {
            get;
            set;
        }

        public void Load(Stream stream)
        {
            OnLoad(stream);

            // For a 1000-sample file the loop end becomes 1000; the setter accepts it as long as
            // the loop start is not above that.
            if (LoopEndSample == 0)
                LoopEndSample = Length;
        }

        public abstract void OnLoad(Stream stream);
        
        public abstract void Create(Stream stream, IAudioDescription audioDescription);
        public abstract IAudioDescription CreateAudioDescriptionFromSetup(SoundEngine soundEngine);

        public AudioFilePathBase(AudioFileDescription description) : base(description)
        {
        }
    }
}
