/*
 * Keeps an ordered registry of audio format descriptions and uses it to say whether a path or a
 * stream is supported and to build a loaded instance from a stream. Descriptions are probed in the
 * order they were registered, and the first match wins. The stream methods set Position, so they
 * need a seekable stream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SoundEngine3.AudioFile;

namespace SoundEngine3.AudioContent
{
    public class AudioSampleManager
    {
        private List<AudioFileDescription> mAudioSampleDescriptions = new List<AudioFileDescription>();

        public IEnumerable<AudioFileDescription> AudioSampleDescriptions
        {
            get { return this.mAudioSampleDescriptions; }
        }

        public void RegisterAudioSample(AudioFileDescription type)
        {
            if (type == null)
                throw new ArgumentNullException("type");

            // Duplicates are found with List.Contains, that is by Equals, so the same description
            // object cannot be registered twice.
            if (mAudioSampleDescriptions.Contains(type))
                throw new SoundEngine3InternalException("AudioSampleDescription type already added.");
            mAudioSampleDescriptions.Add(type);
        }

        public bool FileTypeSupported(string path)
        {
            for (int i = 0; i < mAudioSampleDescriptions.Count; i++)
            {
                AudioFileDescription descr = mAudioSampleDescriptions[i];
                // The suffix test runs on the lowered path and has no dot, so with "wav" both
                // "a.WAV" and "rawwav" match; an empty registry returns false.
                if (path.ToLower().EndsWith(descr.FilenameType))
                    return true;
            }

            return false;
        }

        public bool FileSupported(Stream stream)
        {
            for (int i = 0; i < mAudioSampleDescriptions.Count; i++)
            {
                AudioFileDescription descr = mAudioSampleDescriptions[i];
                // The stream is rewound before every probe, because a probe reads from it and may
                // leave it anywhere.
                stream.Position = 0;
                if (descr.FileSupported(stream))
                    return true;
            }

            return false;
        }

        public AudioFilePathBase CraeteAudioSampleByStream(Stream stream)
        {
            for (int i = 0; i < mAudioSampleDescriptions.Count; i++)
            {
                AudioFileDescription descr = mAudioSampleDescriptions[i];
                stream.Position = 0;
                if (descr.FileSupported(stream))
                {
                    // Rewinding again makes Load start at the header whatever the probe left
                    // behind; WaveFile, for one, keeps this stream and disposes it later.
                    stream.Position = 0;
                    var inst = descr.CreateInstance();
                    inst.Load(stream);
                    return inst;
                }
            }

            // Null means no registered description accepted the stream.
            return null;
        }
    }
}
