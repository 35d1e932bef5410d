/*
 * Turns audio from an AudioBufferProcessor into requests of any size by keeping a queue of ready
 * blocks and serving an arbitrary number of samples from it. Each call to Process pulls whole
 * blocks from the processor until the queue holds at least the requested count. It interleaves the
 * channels into pooled float lists, flattens the queue and writes the first sampleCount values as
 * floats and 16-bit shorts. It then drops exactly those values from the front of the queue, so any
 * leftover samples are served first on the next call. Config must set the block size and channel
 * count before Process is first used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SoundEngine3.Performance;
using SoundEngine3.AudioProcessing;
using SharpDepend.Datatypes;

namespace SoundEngine3.AudioIO
{    
    /// <summary>
    /// Feeds the audio in variable sized chunks
    /// </summary>
    public class AudioVariableFeeder
    {
        /// <summary>
        /// Queue of interleaved blocks not yet handed out, oldest first; only the front block can
        /// be partly consumed.
        /// </summary>
        List<FastStructList<float>> mProcessedBuffers = new List<FastStructList<float>>();
        /// <summary>
        /// Supplies both the per-block lists and the temporary flattened list, and takes them back
        /// once they are used up.
        /// </summary>
        DataTypes.Pool<FastStructList<float>> processBufferPool = new DataTypes.Pool<FastStructList<float>>();
        AudioBufferProcessor AudioBufferProcessor;

        private bool mFirstInit;

        private int PreferredBufferSize;
        private int OutputChannels;

        public AudioVariableFeeder(AudioBufferProcessor audioBufferProcessor)
        {
            this.AudioBufferProcessor = audioBufferProcessor;
        }

        /// <summary>
        /// The block length is bufferSize times outputChannels, so 512 and 2 give blocks of 1024
        /// interleaved floats.
        /// </summary>
        public void Config(int bufferSize, int outputChannels)
        {
            this.PreferredBufferSize = bufferSize;
            this.OutputChannels = outputChannels;
        }

        /// <summary>
        /// Counts interleaved values, not frames, across every queued block.
        /// </summary>
        private static int GetProcessedBufferLength(List<FastStructList<float>> buffers)
        {
            int fullLength = 0;
            for (int m = buffers.Count - 1; m >= 0; m--)
                fullLength += buffers[m].Count;
            return fullLength;
        }

        /// <summary>
        /// Processes the audio
        /// </summary>
        public int Process(AudioProcessing.BaseAudioBuffer AudioOutput, float[] buffer, int offset, short[] audioIO, int sampleCount)
        {
            int iterations = 0;
            // With 1024-value blocks, 300 queued values and a request of 2000, two more blocks are
            // pulled, giving 2348 queued values.
            while (GetProcessedBufferLength(this.mProcessedBuffers) < sampleCount)
            {
                iterations++;
                // Each new block takes the next buffer the processor has made.
                AudioBufferProcessor.GetBuffer(AudioOutput);
                FastStructList<float> processBuffer = processBufferPool.GetObject();
                processBuffer.ResetLength(this.PreferredBufferSize * this.OutputChannels);

                for (int c = this.OutputChannels, cIndex = 0; cIndex < c; cIndex++)
                {
                    var samples = AudioOutput.Channels[cIndex].Samples;
                    int len = AudioOutput.Channels[cIndex].Samples.Length;
                    // Channel cIndex fills every c-th slot starting at cIndex; with two channels,
                    // channel 1's samples 0, 1 and 2 land at 1, 3 and 5.
                    for (int i = cIndex, z = 0; z < len * c; z += c, i += c)
                    {
                        processBuffer[i] = (float)samples[z / c];
                    }
                }

                mProcessedBuffers.Add(processBuffer);
            }

            if (mProcessedBuffers.Count == 0)
                System.Diagnostics.Debugger.Break();

            // flatten the buffers
            FastStructList<float> processedBuffer = processBufferPool.GetObject();
            // Joins the queued blocks into one contiguous list so the copy loop below can index
            // the values straight through block boundaries.
            processedBuffer.ResetLength(GetProcessedBufferLength(this.mProcessedBuffers));
            int offset2 = 0;
            for (int i = 0; i < mProcessedBuffers.Count; i++)
            {
                int len = mProcessedBuffers[i].Count;
                Array.Copy(mProcessedBuffers[i].ToArray(), 0, processedBuffer.ToArray(), offset2, len);
                offset2 += len;
            }

            // convert to short
            for (int i = 0; i < sampleCount; i++)
            {
                float val = processedBuffer[i];

                if (buffer != null)
                    buffer[i + offset] = val;

                // The float is scaled to the short range and truncated; 0.5 becomes 16383.
                audioIO[i + offset] = (short)(val * short.MaxValue);
            }

            // clear buffers
            processBufferPool.ReleaseObject(processedBuffer);

            // Removes the values just written from the front of the queue. With blocks of 1024 and
            // 1024 and a request of 1300, the first block goes back to the pool, 276 remain to
            // drop, and the second block keeps its last 748 values.
            int remain = sampleCount;
            int i2 = 0;
            while (true)
            {
                // delete things
                if (remain >= mProcessedBuffers[0].Count)
                {
                    // remove whole ones
                    var processed = mProcessedBuffers[0];
                    remain -= processed.Count;
                    processBufferPool.ReleaseObject(processed);
                    mProcessedBuffers.RemoveAt(0);

                    if (mProcessedBuffers.Count == 0)
                    {
                        if (remain == 0)
                            break;
                        else
                            break; 
                    }
                }
                else
                {
                    // remove from some
                    var ret = mProcessedBuffers[0];
                    
                    int sub = ret.Count - remain;
                    // Shifts the unread tail to the start of the same list, and SetLength then
                    // cuts off the rest.
                    Array.Copy(ret.ToArray(), remain, ret.ToArray(), 0, sub);
                    ret.SetLength(sub);

                    break;
                }
                i2++;
            }

            return sampleCount;
        }
    }
}
