/*
 * Holds multichannel audio as an array of Channel sample buffers, together with a sample rate and
 * an owner object. SetChannels and SetBufferSize shape the buffer, keeping the existing Channel
 * objects when the count is unchanged. Merge hands another buffer's channels to SoundLib, and Set
 * copies another buffer into this one. Clear, HasAudio and the validity checks walk every channel.
 * Channels must be set before any of these are called.
 */
using SoundEngine3.Debug;
using System;

namespace SoundEngine3.AudioProcessing {
    public sealed class BaseAudioBuffer {
        SoundEngine3.Debug.InstanceCounter ICOUNTER;

        public Channel[] Channels { get; private set; }
        public double SampleRate { get; set; }

        public object Owner { get; private set; }

        public BaseAudioBuffer(object owner) {
            ICOUNTER = new SoundEngine3.Debug.InstanceCounter(this);
            Owner = owner;
        }

        /// <summary>
        /// Keeps the current per-channel size, read from channel 0, or uses 0 when there are no
        /// channels. Example: 2 channels of 512 resized to 4 gives 4 channels of 512.
        /// </summary>
        public void SetChannels(int channelCount) {
            int bufferSize = 0;

            if (Channels != null && Channels.Length != 0) {
                bufferSize = Channels[0].BufferSize;
            }

            SetChannels(channelCount, bufferSize);
        }

        public void SetChannels(int channelCount, int bufferSize) {
            // New Channel objects are made only when the count changes. Otherwise only their
            // sample arrays may be reallocated.
            if (Channels == null || channelCount != Channels.Length) {
                Channels = new Channel[channelCount];

                for (int i = channelCount - 1; i >= 0; --i) {
                    Channels[i] = new Channel();
                }
            }

            for (int i = channelCount - 1; i >= 0; --i) {
                Channels[i].SetBufferSize(bufferSize);
            }
        }

        public void SetBufferSize(int bufferSize) {
            for (int i = Channels.Length - 1; i >= 0; --i) {
                Channels[i].SetBufferSize(bufferSize);
            }
        }

        /// <summary>
        /// Same as the overload below with a volume of 1.0.
        /// </summary>
        public void Merge(BaseAudioBuffer buffer) {
            for (int i = this.Channels.Length - 1; i >= 0; --i) {
                Channel channel1 = this.Channels[i];
                Channel channel2 = buffer.Channels[i];
                SoundLib.Merge(channel1.Samples, channel2.Samples, 1.0);
            }
        }

        /// <summary>
        /// Pairs channels by index, so the other buffer needs at least this buffer's channel count.
        /// </summary>
        public void Merge(BaseAudioBuffer buffer, double volume) {
            for (int i = this.Channels.Length - 1; i >= 0; --i) {
                Channel channel1 = this.Channels[i];
                Channel channel2 = buffer.Channels[i];
                SoundLib.Merge(channel1.Samples, channel2.Samples, volume);
            }
        }

        public void Set(BaseAudioBuffer buffer) {
            SampleRate = buffer.SampleRate;

            // Only a count mismatch reshapes the buffer. New channels take the size of the
            // source's channel 0.
            if (this.Channels == null || this.Channels.Length != buffer.Channels.Length) {
                // if count empty, set zero count (do not copy if arrays)
                if (buffer.Channels.Length != 0) {
                    this.SetChannels(buffer.Channels.Length, buffer.Channels[0].Samples.Length);
                } else {
                    this.SetChannels(0, 0);
                }
            }

            // Copy buffer to buffer
            for (int i = this.Channels.Length - 1; i >= 0; --i) {
                // set buffer size if not same
                if (buffer.Channels[i].BufferSize != this.Channels[i].BufferSize) {
                    // Resizes every channel of this buffer at once, so the channels are taken to
                    // share one size. Reallocated arrays start at zero before the copy fills them.
                    this.SetBufferSize(buffer.Channels[i].BufferSize);
                }

                // Copies this channel's length, which now equals the source channel's length.
                Array.Copy(buffer.Channels[i].Samples, this.Channels[i].Samples, this.Channels[i].Samples.Length);
            }
        }

        public void Clear() {
            for (int i = Channels.Length - 1; i >= 0; --i) {
                Channel channel = Channels[i];
                SoundLib.ClearAudio(channel.Samples, 0, channel.Samples.Length);
            }
        }

        public bool HasAudio() {
            for (int i = 0; i < Channels.Length; ++i) {
                // Stops at the first channel that SoundLib reports as having audio.
                if (SoundLib.HasAudio(Channels[i].Samples)) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns nothing and hands every sample to SoundMath.IsValidInternal. IsValid, unlike
        /// this, stops at the first invalid sample.
        /// </summary>
        public void IsValidInternal() {
            for (int c = 0; c < this.Channels.Length; ++c) {
                var channel = this.Channels[c];

                for (int i = 0; i < channel.Samples.Length; ++i) {
                    SoundMath.IsValidInternal(channel.Samples[i]);
                }
            }
        }

        public bool IsValid() {
            for (int c = 0; c < this.Channels.Length; ++c) {
                var channel = this.Channels[c];

                for (int i = 0; i < channel.Samples.Length; ++i) {
                    if (SoundMath.IsValid(channel.Samples[i]) == false) {
                        return false;
                    }
                }
            }

            return true;
        }
    }
}
