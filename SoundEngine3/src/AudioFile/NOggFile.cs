/*
 * Decodes a whole Ogg Vorbis stream into two in-memory 16-bit arrays, one per output channel, and
 * serves samples from them by index. OnLoad opens the stream with VorbisReader and copies
 * key=value comment tags into a dictionary. It sets the loop points from the START and END tags,
 * then reads float blocks and scales them to short. Mono input is written to both arrays and
 * stereo input is split by interleaved pairs, while other channel counts store no samples. The
 * arrays grow through EnsureCapacity and are trimmed once decoding ends, so Length and GetSample
 * cover exactly the decoded frames. Creating and recording throw NotSupportedException.
 */
using NVorbis;
using SoundEngine3.AudioProcessing;
using System;
using System.Collections.Generic;
using System.IO;

namespace SoundEngine3.AudioFile
{
    /// <summary>Represents an Ogg Vorbis file wrapper.</summary>
    public class NOggFile : AudioFileBase<NOggDescription>
    {
        /// <summary>
        /// Holds the first value seen for each tag key; InitializeTags fills it and OnLoad reads
        /// loop points from it.
        /// </summary>
        private readonly Dictionary<string, string> mTags = new Dictionary<string, string>();

        /// <summary>
        /// Left and right samples, always kept at the same length; OnLoad must run before Length or
        /// GetSample can read them.
        /// </summary>
        private short[] AudioLeft;
        private short[] AudioRight;
        /// <summary>
        /// Upper bound on stored frames, taken from the reader's TotalSamples and clamped to the
        /// range 0 to int.MaxValue.
        /// </summary>
        private int AudioLength;
        private int m_bufferCount, m_length;
        private int m_bufferIndex = -1;

        /// <summary>Initializes the file wrapper.</summary>
        /// <param name="description">AudioFileDescription</param>
        public NOggFile(AudioFileDescription description) : base(description)
        { }

        /// <summary>Not supported.</summary>
        /// <param name="stream">filestream</param>
        /// <param name="audioDescription">description</param>
        public override void Create(Stream stream, NOggDescription audioDescription)
        {
            throw new NotSupportedException();
        }

        /// <summary>Loads audio data into 16-bit buffers for direct access.</summary>
        /// <param name="stream">Reads vorbis stream.</param>
        public override void OnLoad(Stream stream)
        {
            using (VorbisReader vorbis = new VorbisReader(stream, true))
            {
                var channels = vorbis.Channels;
                this.SourceSampleRate = vorbis.SampleRate;

                var totalTime = vorbis.TotalTime;
                InitializeTags(vorbis);

                int loopSample;
                // A tag value that does not parse as an int leaves the base loop point unchanged.
                if (mTags.ContainsKey("START") && int.TryParse(mTags["START"], out loopSample))
                {
                    base.LoopStartSample = loopSample;
                }
                if (mTags.ContainsKey("END") && int.TryParse(mTags["END"], out loopSample))
                {
                    base.LoopEndSample = loopSample;
                }

                long totalSamples = vorbis.TotalSamples;
                // For example, a negative TotalSamples gives 0, so both arrays start empty and the
                // decode loops store nothing.
                this.AudioLength = totalSamples > int.MaxValue ? int.MaxValue : (int)Math.Max(0L, totalSamples);

                // ReadSamples fills interleaved floats, so one 16384-value block holds 16384 mono
                // frames or 8192 stereo frames.
                float[] buffer = new float[16384];
                // The first allocation is at most one block, so a short file is never
                // over-allocated; longer files grow through EnsureCapacity.
                AudioLeft = new short[Math.Min(AudioLength, buffer.Length)];
                AudioRight = new short[Math.Min(AudioLength, buffer.Length)];
                int count;
                int i = 0;
                while ((count = vorbis.ReadSamples(buffer, 0, buffer.Length)) > 0)
                {
                    if (channels == 1)
                    {
                        for (int source = 0; source < count; source++)
                        {
                            if (i >= AudioLength)
                                break;

                            EnsureCapacity(i);

                            // Scaling by 32767 maps the range -1..1 onto short; for example 0.5
                            // gives 16383.5, which the cast truncates to 16383.
                            AudioLeft[i] = (short)(buffer[source] * 32767.0f);
                            AudioRight[i] = (short)(buffer[source] * 32767.0f);

                            i++;
                        }

                    } else if (channels == 2)
                    {
                        // Steps over frames of two values, and the source + 1 test skips a
                        // trailing value that has no partner.
                        for (int source = 0; source + 1 < count; source += 2)
                        {
                            // Writing stops once AudioLength frames are stored, but the outer loop
                            // keeps reading until the reader returns 0.
                            if (i >= AudioLength)
                                break;

                            EnsureCapacity(i);

                            AudioLeft[i] = (short)(buffer[source] * 32767.0f);
                            AudioRight[i] = (short)(buffer[source + 1] * 32767.0f);

                            i++;
                        }
                    }
                }

                // Trims to the decoded count; for example 20000 frames held in a 32768-slot array
                // leave arrays of 20000.
                if (i < AudioLeft.Length)
                {
                    AudioLeft = ResizeBuffer(AudioLeft, i);
                    AudioRight = ResizeBuffer(AudioRight, i);
                }
            }            
        }

        /// <summary>
        /// Doubles the capacity but never beyond AudioLength, using long math so the doubling
        /// cannot overflow int. With 16384 slots, index 16384 and AudioLength 100000, the new size
        /// is min(100000, max(32768, 16385)) = 32768; the growth then goes to 65536 and finally
        /// 100000.
        /// </summary>
        private void EnsureCapacity(int index)
        {
            if (index < AudioLeft.Length)
                return;

            int newLength = (int)Math.Min((long)AudioLength, Math.Max((long)AudioLeft.Length * 2, (long)index + 1));
            AudioLeft = ResizeBuffer(AudioLeft, newLength);
            AudioRight = ResizeBuffer(AudioRight, newLength);
        }

        private static short[] ResizeBuffer(short[] array, int length)
        {
            // Copies the shorter of the old and new lengths into a fresh array; any extra slots
            // stay zero.
            short[] result = new short[length];
            Array.Copy(array, result, Math.Min(array.Length, length));
            return result;
        }

        private void InitializeTags(VorbisReader vorbis)
        {
            foreach (var tag in vorbis.Comments)
            {
                // Comments without '=' are ignored.
                if (tag.Contains("="))
                {
                    // Split cuts at every '=', so the value is only the text between the first and
                    // second '='; for example "A=b=c" gives key A and value b.
                    String[] tagValues = tag.Split('=');

                    var key = tagValues[0];
                    var value = tagValues[1];

                    // Keys are compared case-sensitively, so "start" does not match START, and a
                    // repeated key keeps its first value.
                    if (!mTags.ContainsKey(key))
                    {
                        mTags.Add(key, value);
                    }
                }
            }
        }

        /// <summary>Not supported.</summary>
        /// <param name="stream">filestream</param>
        /// <param name="audioDescription">description</param>
        public override void Create(Stream stream, IAudioDescription audioDescription)
        {
            throw new NotSupportedException();
        }

        /// <summary>Creates a default audio description.</summary>
        /// <param name="soundEngine">AudioEngine</param>
        /// <returns>Default description</returns>
        public override IAudioDescription CreateAudioDescriptionFromSetup(SoundEngine soundEngine)
        {
            return new NOggDescription();
        }

        /// <summary>Gets whether the current instance is valid</summary>
        public override bool IsValid
        {
            get { return true; }
        }

        /// <summary>
        /// Gets the total length of the audio buffer.
        /// </summary>
        public override double Length { get { return AudioLeft.Length; } }

        /// <summary>
        /// Gets whether the audio file supports streaming.
        /// </summary>
        public override bool CanStream { get { return false; } }

        /// <summary>
        /// Unused.
        /// </summary>
        public override void Dispose()
        { }

        /// <summary>Gets whether your are recording to this instance.</summary>
        public override bool IsRecording { get { return false; } }

        /// <summary>
        /// Gets the sample value at the specified sample position.
        /// </summary>
        /// <param name="channelIndex">The channel to get the data from.</param>
        /// <param name="index">The sample position.</param>
        public override double GetSample(int channelIndex, int index)
        {
            // Channel 0 reads the left array and any other index reads the right one; the values
            // are returned in short range, not scaled back to -1..1.
            if(channelIndex == 0)
            {
                return AudioLeft[index];
            }
            else
            {
                return AudioRight[index];
            }
        }

        /// <summary>Not supported.</summary>
        /// <param name="left">Left Channel</param>
        /// <param name="right">Right Channel</param>
        /// <param name="audioFileSamplePosition">Sample position inside the audio file</param>
        /// <param name="channelsSampleOffset">Channel sample offset</param>
        /// <param name="sampleLength">Sample length</param>
        public override int Record(Channel left, Channel right, long audioFileSamplePosition, int channelsSampleOffset, int sampleLength)
        {
            throw new NotSupportedException();
        }
    }
}
