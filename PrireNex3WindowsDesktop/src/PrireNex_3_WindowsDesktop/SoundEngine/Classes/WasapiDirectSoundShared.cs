/*
 * Pulls audio from the engine in fixed-size blocks and hands it to an NAudio output driver as
 * interleaved floats. The driver calls WaveProvider32.Read with bytes, which becomes a float count
 * for Read. Read runs OnInit once, on its first call, and then asks AudioBufferProcessor for as
 * many blocks as the request needs. Each block request fires BufferNeeded, where the subclass
 * fills the input channels through FeatchInputSamples before the engine renders into AudioOutput.
 * Blocks that are only partly used stay queued for the next Read, and spent blocks go back to
 * processBufferPool.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NAudio.Wave;
using SharpDepend.Datatypes;
using SoundEngine3.AudioContent;
using SoundEngine3.AudioIO;
using SoundEngine3.AudioProcessing;
using SoundEngine3.DataTypes;
using SoundEngine3.Performance;
using SoundEngine3.Internal;

namespace PrireNex_3_WindowsDesktop.SoundEngine.Classes {
    /// <summary>
    /// Pull interface: Read writes interleaved float samples into buffer starting at offset.
    /// </summary>
    public interface IPlaybackStream {
        int Read(float[] buffer, int offset, int sampleCount);
    }

    public abstract class WasapiDirectSoundShared : BaseAudioDriver, IPlaybackStream {
        /// <summary>
        /// Latency choices in milliseconds for the adapters' GUI controls. Each value equals its
        /// number, so an int latency casts straight to a member, e.g. 40 to _40.
        /// </summary>
        public enum MillisecondsLatency {
            _10 = 10,
            _20 = 20,
            _30 = 30,
            _40 = 40,
            _50 = 50,
            _60 = 60,
            _70 = 70,
            _80 = 80,
            _90 = 90,
            _100 = 100,
            _150 = 150,
            _200 = 200,
            _250 = 250,
            _300 = 300,
            _400 = 400,
            _500 = 500,
        }

        /// <summary>
        /// Set by the first successful OnInit inside Read and cleared by Destroy, so the next Read
        /// after Destroy runs OnInit again.
        /// </summary>
        private bool mFirstInit;

        public bool IsInitialized {
            get {
                return mFirstInit;
            }
        }

        protected virtual bool OnInit() {
            return true;
        }
        protected virtual void OnDestroy() {

        }

        /// <summary>
        /// Lets the subclass release its driver state first, then forces OnInit to run again on the
        /// next Read.
        /// </summary>
        public void Destroy() {
            OnDestroy();
            mFirstInit = false;
        }

        protected readonly AudioBufferProcessor AudioBufferProcessor;

        public WasapiDirectSoundShared(string name) : base(name) {
            // The processor calls back through BufferNeeded whenever a new block is needed, so the
            // handler is attached before any Read can ask for data.
            AudioBufferProcessor = new AudioBufferProcessor(this.Name);
            AudioBufferProcessor.BufferNeeded += MAudioBufferProcessor_BufferNeeded;
        }

        private void MAudioBufferProcessor_BufferNeeded(SoundEngine3.AudioProcessing.BaseAudioBuffer output) {
            // Input channels are filled, from last to first, before the engine renders, so
            // recorded input is current for the block being produced.
            for (int i = InputChannels - 1; i >= 0; --i) {
                FeatchInputSamples(AudioInput.Channels[i]);
            }

            RaiseOnBufferUpdate(output);
        }

        // Public Interface
        public void Config(int outputChannels, int bufferSize) {
            AudioBufferProcessor.Config(outputChannels, bufferSize);
        }

        /// <summary>
        /// Interleaved blocks that were rendered but not yet fully handed to the driver; the first
        /// entry may be a partly used block shifted to its start.
        /// </summary>
        private List<FastStructList<float>> mProcessedBuffers = new List<FastStructList<float>>();
        private Pool<FastStructList<float>> processBufferPool = new Pool<FastStructList<float>>();

        public int Read(float[] buffer, int offset, int sampleCount) {
            if (sampleCount == 0) {
                return 0;
            }

            lock (this) { // locking our self may be bad? This mehtod is out put thred exclusive
                // If OnInit fails, Read reports the full count without writing to buffer, and it
                // tries OnInit again on the next call.
                if (!mFirstInit) {
                    mFirstInit = OnInit();
                    if (!mFirstInit) {
                        return sampleCount; // Return something non crash-proof. We will not support this.
                    }
                }
                int incomingCounter = 0;
                // Whole blocks are rendered until the queue covers the request; e.g. with 512
                // floats per block and sampleCount 700, two blocks are rendered.
                while (GetProcessedBufferLength(mProcessedBuffers) < sampleCount) { // Requesting data from our broad.
                    incomingCounter++;
                    // Output channels are cleared first so every block is rendered from silence.
                    foreach (Channel channel in AudioOutput.Channels) {
                        Array.Clear(channel.Samples, 0, channel.Samples.Length);
                    }
                    AudioBufferProcessor.GetBuffer(AudioOutput);

                    // Interlace version of our buffer channels. 
                    FastStructList<float> interlacedBuffer = processBufferPool.GetObject();
                    // One interleaved block holds PreferredBufferSize frames times OutputChannels
                    // values.
                    interlacedBuffer.ResetLength(PreferredBufferSize * OutputChannels);

                    for (int i = 0, j = OutputChannels; i < j; i++) { // Channel scanning
                        double[] input = AudioOutput.Channels[i].Samples;
                        int limInput = AudioOutput.Channels[i].Samples.Length;
                        int writeStart = i;
                        int step = j;
                        int l = -1;
                        // Channel i goes into every j-th slot starting at i; with 2 channels of 4
                        // samples, channel 0 fills 0,2,4,6 and channel 1 fills 1,3,5,7.
                        for (int k = writeStart; k < limInput * j; k += step) {
                            double readValue = input[++l];
                            interlacedBuffer[k] = (float)readValue;
                        }
                    }

                    // Add to cache
                    mProcessedBuffers.Add(interlacedBuffer);
                }

                if (mProcessedBuffers.Count == 0) { // Oh noes!
                    System.Diagnostics.Debugger.Break();
                }

                // All queued blocks are joined in order into one pooled scratch buffer, so the
                // copy to the caller can ignore block boundaries.
                FastStructList<float> collectionBuffer = processBufferPool.GetObject();
                collectionBuffer.ResetLength(GetProcessedBufferLength(mProcessedBuffers));

                int currentIndex = 0;
                for (int p = 0; p < mProcessedBuffers.Count; ++p) {
                    int length = this.mProcessedBuffers[p].Count;
                    Array.Copy(mProcessedBuffers[p].ToArray(), 0, collectionBuffer.ToArray(), currentIndex, length);
                    currentIndex += length;
                }

                // Only sampleCount values are copied out; the rest of the queue is kept for later
                // calls.
                for (int i = 0; i < sampleCount; i++) {
                    buffer[i + offset] = collectionBuffer[i];
                }

                processBufferPool.ReleaseObject(collectionBuffer);


                // Used blocks are returned to the pool; a partly used first block is shifted left
                // so the rest is read first next time.
                int remainingSamples = sampleCount;
                // Continuing the example, 700 uses up the first 512-value block and leaves 188.
                // The second block is then shifted left by 188 and kept with 324 values.
                int g = 0;
                while (true) {

                    if (remainingSamples >= mProcessedBuffers[0].Count) {
                        // We used everything
                        FastStructList<float> temp = mProcessedBuffers[0];
                        remainingSamples -= temp.Count;
                        processBufferPool.ReleaseObject(temp);
                        mProcessedBuffers.RemoveAt(0);
                        if (mProcessedBuffers.Count == 0) {
                            break;
                        }
                    } else {
                        // Move left
                        FastStructList<float> temp = mProcessedBuffers[0];
                        int newLength = temp.Count - remainingSamples;
                        Array.Copy(temp.ToArray(), remainingSamples, temp.ToArray(), 0, newLength);
                        temp.SetLength(newLength);
                        break;
                    }
                    g++;
                }

                return sampleCount;
            }
        }

        /// <summary>
        /// Total queued floats across all blocks. Read compares it with the request and sizes the
        /// scratch buffer from it.
        /// </summary>
        private static int GetProcessedBufferLength(List<FastStructList<float>> buffers) {
            int sum = 0;

            for (int i = buffers.Count - 1; i >= 0; i--) {
                sum += buffers[i].Count;
            }

            return sum;
        }

        protected readonly RecordHelper RecordHelper = new RecordHelper();

        protected abstract void FeatchInputSamples(Channel inputChannel);

        /// <summary>
        /// NAudio wave provider that presents Read as a 32-bit IEEE float stream; byte offsets and
        /// counts are divided by 4 because each float takes 4 bytes.
        /// </summary>
        internal class WaveProvider32 : IWaveProvider {
            private WasapiDirectSoundShared mInstance;
            private WaveFormat waveFormat;

            public WaveProvider32(WasapiDirectSoundShared instance, int sampleRate, int channels)
                : this(sampleRate, channels) {
                mInstance = instance;
            }

            public WaveProvider32(int sampleRate, int channels) {
                SetWaveFormat(sampleRate, channels);
            }

            private WaveBuffer waveBuffer = new WaveBuffer(0);

            /// <summary>
            /// Replaces the format NAudio sees; its channel count has to match the interleaving
            /// done in Read.
            /// </summary>
            public void SetWaveFormat(int sampleRate, int channels) {
                this.waveFormat = WaveFormat.CreateIeeeFloatWaveFormat(sampleRate, channels);
            }

            public int Read(byte[] buffer, int offset, int count) {
                try {
                    waveBuffer.BindTo(buffer);
                    // E.g. 4096 bytes become 1024 floats, and the 1024 reported back become 4096
                    // bytes again.
                    int floatCount = count / 4;
                    return mInstance.Read(waveBuffer.FloatBuffer, offset / 4, floatCount) * 4;
                } catch (Exception ex) {
                    // The exception goes to the driver's Crash handler before it propagates.
                    mInstance.Crash(ex);
                    throw; // Rethrow, so the driver can cancel playback
                }
            }

            public WaveFormat WaveFormat {
                get { return waveFormat; }
            }
        }
    }
}
