using System.Collections.Generic;
using System.IO;

using SoundEngine3.DspPlugins.Meta;

namespace SoundEngine3.AudioFile
{
    /// <summary>
    /// Describes one audio file format: its name, suffix, which directions it supports, how to
    /// detect it and how to create an instance of it.
    /// </summary>
    public abstract class AudioFileDescription
    {
        /// <summary>
        /// The name of this type of audio file.
        /// </summary>
        public abstract string Name { get; }
        /// <summary>
        /// The filesuffix type used in filename.*
        /// </summary>
        public abstract string FilenameType { get; }

        /// <summary>
        /// Support loadings this file.
        /// </summary>
        public abstract bool SupportDecode { get; }
        /// <summary>
        /// Is true if this file class has the ability to write audio files.
        /// </summary>
        public abstract bool SupportEncode { get; }

        /// <summary>
        /// Returns true if this file is one of its kind.
        /// </summary>
        /// <param name="stream">The stream of the audio file.</param>
        /// <returns>If true this audio file is one of its kind.</returns>
        public abstract bool FileSupported(Stream stream);

        /// <summary>
        /// Creates an instance of this audio file.
        /// </summary>
        /// <returns></returns>
        public abstract AudioFilePathBase CreateInstance();

        /// <summary>
        /// Override to get ui controls when an audio file is instanced.
        /// </summary>
        /// <param name="settings"></param>
        public virtual void GetSettings(List<ParameterProperties> settings)
        {

        }

        /// <summary>
        /// Setups the audio file by its created audio description.
        /// </summary>
        /// <param name="audioFile"></param>
        /// <returns></returns>
        public virtual IAudioDescription SetupAudioFile(AudioBase audioFile)
        {
            // The default returns null, meaning this description sets nothing up for the file.
            return null;
        }
    }
}
