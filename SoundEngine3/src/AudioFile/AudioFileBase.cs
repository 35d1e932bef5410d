/*
 * Gives each file format a Create method and a SetDescription hook typed to its own description
 * class; SetDescription does nothing unless overridden.
 */
using System.IO;

namespace SoundEngine3.AudioFile
{
    public abstract class AudioFileBase<TAudioDesc> : AudioFilePathBase where TAudioDesc : IAudioDescription
    {
        public abstract void Create(Stream stream, TAudioDesc audioDescription);

        public virtual void SetDescription(TAudioDesc description)
        {
        }

        public AudioFileBase(AudioFileDescription description): base(description)
        {
        }
    }
}
