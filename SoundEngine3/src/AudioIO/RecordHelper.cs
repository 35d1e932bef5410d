/*
 * Buffers captured samples and hands them out in output-sized chunks, resampling with
 * nearest-neighbor interpolation when the input and output rates differ. SetupOutput and
 * SetupRecording store the two rates and recompute the pitch ratio. The Fill methods append to the
 * capture buffer, and FillOutput drains it. Every member except FillInputLockfree takes a lock on
 * the instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SharpDepend.Datatypes;

namespace SoundEngine3.AudioIO
{
    public class RecordHelper
    {
        /// <summary>
        /// Holds captured samples waiting for FillOutput; it starts with room for 8192 values.
        /// </summary>
        private FastStructList<double> mAudioCaptureBuffer = new FastStructList<double>(8192);
        private int mOutputSamples, mInputSamples;
        private AudioProcessing.Algorithms.SampleInterpolations.SampleInterpolationDescription<AudioProcessing.Algorithms.SampleInterpolations.NearestNeighborInterpolation> mRecordInterpolation =
            new AudioProcessing.Algorithms.SampleInterpolations.SampleInterpolationDescription<AudioProcessing.Algorithms.SampleInterpolations.NearestNeighborInterpolation>(1);
        /// <summary>
        /// Recomputed by Setup from both rates whenever either one changes.
        /// </summary>
        private double mPitch;

        public void SetupOutput(int sampleRate)
        {
            lock(this)
            {
                mOutputSamples = sampleRate;
                Setup();
            }
        }

        public void SetupRecording(int sampleRate)
        {
            lock (this)
            {
                mInputSamples = sampleRate;
                Setup();
            }
        }

        /// <summary>
        /// Clears the input buffer
        /// </summary>
        public void ClearInput()
        {
            lock (this)
            {
                mAudioCaptureBuffer.Clear();
            }
        }

        public void FillInput(double[] input)
        {
            lock (this)
            {
                mAudioCaptureBuffer.AddRange(input);
            }
        }

        public void FillInput(double input)
        {
            lock (this)
            {
                mAudioCaptureBuffer.Add(input);
            }
        }

        /// <summary>
        /// This method takes no lock, so it is not excluded from running alongside the locked
        /// members.
        /// </summary>
        public void FillInputLockfree(double input)
        {
            mAudioCaptureBuffer.Add(input);
        }

        public void FillOutput(double[] output)
        {
            lock (this)
            {
                // Output is produced only when the buffer scaled by the pitch exceeds the request;
                // otherwise silence is written and the samples are kept for a later call.
                if (mAudioCaptureBuffer.Count * mPitch > output.Length)
                {
                    double[] tobecopied = mAudioCaptureBuffer.ToArray();
                    // At a pitch of exactly 1 the samples are copied straight across without
                    // interpolation.
                    if (mPitch == 1)
                    {
                        Array.Copy(tobecopied, output, output.Length);
                        mAudioCaptureBuffer.RemoveRange(0, output.Length);
                    }
                    else
                    {
                        // The output is zeroed before Convert writes into it.
                        SoundLib.ClearAudio(output, 0, output.Length);

                        int length = mAudioCaptureBuffer.Count;
                        mRecordInterpolation.Convert(0, tobecopied, output, ref length, mInputSamples, mOutputSamples, AudioProcessing.Algorithms.SampleInterpolations.InterpolationState.Continue, 0);

                        // Whatever value Convert leaves in length is the number of captured
                        // samples removed.
                        mAudioCaptureBuffer.RemoveRange(0, length);
                    }
                }
                else
                {
                    SoundLib.ClearAudio(output, 0, output.Length);
                }
            }
        }

        private void Setup()
        {
            mPitch = SoundMath.ConvertToPitch(mOutputSamples, mInputSamples);
        }
    }
}
