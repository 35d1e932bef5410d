using SoundEngine3.AudioFile;
using System.IO;

namespace SoundEngine3.AudioContent
{
    /// <summary>
    /// Raised when a mixer channel is added or removed.
    /// </summary>
    public delegate void EventOnAddedMixerChannel(MixerChannel addedChannel);
    public delegate void EventOnRemovedMixerChannel(MixerChannel addedChannel);

    /// <summary>
    /// A source that can capture its output; IsRecordable is set once recording has been enabled.
    /// </summary>
    public interface IRecordableSource
    {
        string Name { get; set; }

        /// <summary>
        /// Flag that is set if we have used EnableRecording
        /// </summary>
        bool IsRecordable{get; set;}

        /// <summary>
        /// Access of the recorded audio
        /// </summary>
        AudioBase RecordedAudio { get; set; }

        /// <summary>
        /// Control of recording state
        /// </summary>
        RecordInfo RecordInformation { get; set; }
    }

    /// <summary>
    /// Per-source recording settings; RecordToFile takes precedence over RecordStorage when given.
    /// </summary>
    public struct RecordInfo
    {
        /// <summary>
        /// If we are doing a very long recording it automatically switches to recording into a file instead
        /// Specify this if you want to record directly to a file.
        /// </summary>
        public string RecordToFile;

        /// <summary>
        /// If we want to record and there is not a specified RecordToFile then it does 
        /// what you specify on the RecordStorage variable.
        /// </summary>
        public RecordStorage RecordStorage;
    }

    /// <summary>
    /// Where recorded audio goes when no RecordToFile path is set.
    /// </summary>
    public enum RecordStorage
    {
        /// <summary>
        /// Useful if we need fast write and read access to the audio
        /// </summary>
        InMemory,

        /// <summary>
        /// Useful if we are going to record very long times, where memory consumption is a problem!
        /// </summary>
        File,
    }
}
