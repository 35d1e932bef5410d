// Stand-in for the MP3 file of the FlacBox codec library: decodes the whole file through NLayer
// into 16-bit left and right buffers (mono is copied to both).
using System;
using System.Collections.Generic;
using System.IO;
using NLayer;
using SoundEngine3;
using SoundEngine3.AudioFile;
using SoundEngine3.AudioProcessing;

namespace FlacBoxCodec
{
    class Mp3File : AudioFileBase<Mp3Description>
    {
        short[] mLeft = new short[0];
        short[] mRight = new short[0];

        public Mp3File(AudioFileDescription description) : base(description)
        {
        }

        public override void OnLoad(Stream stream)
        {
            using (var mpeg = new MpegFile(stream))
            {
                SourceSampleRate = mpeg.SampleRate;
                int channels = mpeg.Channels;
                var left = new List<short>();
                var right = new List<short>();
                float[] buffer = new float[16384];
                int count;
                while ((count = mpeg.ReadSamples(buffer, 0, buffer.Length - buffer.Length % channels)) > 0)
                {
                    for (int i = 0; i + channels - 1 < count; i += channels)
                    {
                        left.Add((short)(buffer[i] * 32767.0f));
                        right.Add((short)(buffer[i + channels - 1] * 32767.0f));
                    }
                }
                mLeft = left.ToArray();
                mRight = right.ToArray();
            }
        }

        public override void Create(Stream stream, Mp3Description audioDescription)
        {
            throw new NotSupportedException();
        }

        public override void Create(Stream stream, IAudioDescription audioDescription)
        {
            throw new NotSupportedException();
        }

        public override IAudioDescription CreateAudioDescriptionFromSetup(SoundEngine soundEngine)
        {
            return new Mp3Description();
        }

        public override bool IsValid
        {
            get { return true; }
        }

        public override double Length
        {
            get { return mLeft.Length; }
        }

        public override bool CanStream
        {
            get { return false; }
        }

        public override void Dispose()
        {
        }

        public override bool IsRecording
        {
            get { return false; }
        }

        public override double GetSample(int channelIndex, int index)
        {
            return channelIndex == 0 ? mLeft[index] : mRight[index];
        }

        public override int Record(Channel left, Channel right, long audioFileSamplePosition, int channelsSampleOffset, int sampleLength)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// An MP3 file is only read, so its description holds no settings.
    /// </summary>
    struct Mp3Description : IAudioDescription
    {
    }
}
