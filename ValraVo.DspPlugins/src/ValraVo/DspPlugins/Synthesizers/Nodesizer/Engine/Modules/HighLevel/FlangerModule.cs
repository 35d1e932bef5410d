/*
 * Runs a feedback delay line over the connected audio input. Each sample is written into a
 * circular buffer at mCounter and read back from a fractional position behind it, using four-point
 * cubic interpolation. The read value is scaled by Feedback and added to the input before it is
 * stored. It is also scaled by Output to form the output. The Buffer parameter sets where both the
 * read position and the write counter wrap.
 */
using System;
using RaltaTo.Core;
using ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine;
using ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.Modules;

namespace ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.Modules.HighLevel
{
    [ModuleDisplay("Flanger")]
    class FlangerModule : BaseModule
    {
        InputModuleParameter mDelayTime;
        InputModuleParameter mFeedback;
        InputModuleParameter mOutput;
        InputModuleParameter mBufferLength;

        /// <summary>
        /// Write position in mBuffer. It advances once per sample, wraps to zero at the Buffer
        /// parameter's value, and persists across blocks.
        /// </summary>
        int mCounter;
        /// <summary>
        /// Circular history of written samples, fixed at 1024 entries. Indices wrap at the Buffer
        /// parameter's value, not at this array's length.
        /// </summary>
        double[] mBuffer;

        public ModuleInput Input;
        public ModuleOutput Output;

        public FlangerModule(ModuleManager manager)
            : base(manager)
        {
            // Sets both the array size and the Buffer parameter's default and maximum.
            const int bufferSize = 1024;

            mCounter = 0;
            mBuffer = new double[bufferSize];

            AddInput(Input = new ModuleInput("Input", IOType.Audio, this));
            AddOutput(Output = new ModuleOutput("Output", IOType.Audio, this));

            mDelayTime = new InputModuleParameter(this, "Fla", 0, IOType.Audio)
            {
                Label = "Flanging",
                MinValue = 0.001,
                MaxValue = 1,
            };
            AddModuleParameter(mDelayTime);

            mBufferLength = new InputModuleParameter(this, "Fla", bufferSize, IOType.Audio)
            {
                Label = "Buffer",
                MinValue = 1,
                MaxValue = bufferSize,
            };
            // Changing Buffer clears the history beyond the new length.
            mBufferLength.DirectSet += (value) => { SetBufferLength((int)value); };
            AddModuleParameter(mBufferLength);

            mFeedback = new InputModuleParameter(this, "Fla", 0, IOType.Audio)
            {
                Label = "Feedback",
                MinValue = 0.001,
                MaxValue = 0.9,
            };
            AddModuleParameter(mFeedback);

            mOutput = new InputModuleParameter(this, "Fla", 0, IOType.Audio)
            {
                Label = "Output",
                MinValue = 0,
                MaxValue = 1,
            };
            AddModuleParameter(mOutput);
        }

        public void SetBufferLength(int length)
        {
            // Lengths below 64 are raised to 64 before clearing. For example, a request of 10
            // clears indices 64 to 1023.
            if (length < 64)
            {
                length = 64;
            }
            SoundEngine3.SoundLib.ClearAudio(mBuffer, length, 1024 - length);
        }

        public void Clear()
        {
            SoundEngine3.SoundLib.ClearAudio(mBuffer, 0, mBuffer.Length);
        }

        public void Reset()
        {
            Clear();
        }

        public override void Process()
        {
            // With no input connected, the output buffer is left as it was.
            if (Input.IsConnected)
            {
                var audioIn = Input.FromOutput.AudioBuffer.Buffer;
                var audioOut = Output.AudioBuffer.Buffer;

                int length = audioIn.Length;
                for (int i = 0; i < length; i++)
                {
                    // The read position sits the delay value behind the write counter, and a
                    // negative result wraps by the buffer length. Example: counter 0, delay 0.5
                    // and Buffer 1024 give j = 1023.5, so index is 1023, prev is 1022, next and
                    // next2 wrap to 0, and fraction is 0.5.
                    double j = ((double)mCounter - mDelayTime[i]);
                    if (j < 0) j = (double)mBufferLength[i] + j;

                    int index = (int)Math.Floor(j);
                    int prevIndex = index - 1;
                    int nextIndex = index + 1;
                    int nextIndex2 = index + 2;
                    int bufferLength = (int)mBufferLength[i];
                    // Neighbours wrap around the circular region. The second check covers a Buffer
                    // length of zero.
                    if (prevIndex < 0) prevIndex = bufferLength - 1;
                    if (prevIndex < 0) prevIndex = 0;
                    if (nextIndex >= bufferLength) nextIndex = 0;
                    if (nextIndex2 >= bufferLength) nextIndex2 = 0;

                    double prev = mBuffer[prevIndex];
                    double current = mBuffer[index];
                    double next = mBuffer[nextIndex];
                    double next2 = mBuffer[nextIndex2];
                    double fraction = j - index;
                    // Four-point cubic Hermite polynomial in fraction, with c0 to c2 here and the
                    // cubic term inline. It yields current at fraction 0 and next at fraction 1.
                    double c0 = current;
                    double c1 = 0.5 * (next - prev);
                    double c2 = prev - 2.5 * current + 2 * next - 0.5 * next2;
                    double sample = (((0.5 * (next2 - prev) + 1.5 * (current - next)) * fraction + c2) * fraction + c1) * fraction + c0;

                    // The interpolated sample is fed back into the line at the write position, so
                    // Feedback values near its 0.9 maximum give long decaying repeats.
                    mBuffer[mCounter] = audioIn[i] + sample * mFeedback[i];

                    mCounter++;
                    if (mCounter >= bufferLength)
                        mCounter = 0;

                    // The output carries only the delayed signal scaled by Output; the dry input
                    // is not mixed in here.
                    audioOut[i] = sample * mOutput[i];
                }
            }
        }
    }
}
