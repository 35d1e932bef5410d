/*
 * Base for sample sources that can be played and recorded: subclasses supply samples through
 * GetSample and recording through Record, while this class renders them into output channels.
 * ProcessMethod walks a fractional source position with ramped pitch, volume and pan, reads the
 * sample at the integer part, and hands it with the fractional part and the output slot to
 * SampleInterpolation. The two loop setters keep the start at or below the end, and
 * AudioFilePathBase.Load sets the loop end after decoding. Recording subclasses report progress
 * through RaiseRecordedChunk.
 */
using System;
using SoundEngine3.AudioProcessing;
using SoundEngine3.AudioProcessing.Algorithms;
using SoundEngine3.AudioProcessing.Algorithms.SampleInterpolations;
using SoundEngine3.Debug;

namespace SoundEngine3.AudioFile
{
    public abstract class AudioBase : IDisposable
    {
        private InstanceCounter ICOUNTER;
        public abstract bool IsValid { get; }
        public abstract double Length { get; }
        public abstract bool CanStream { get; }
        public abstract void Dispose();
        public abstract double GetSample(int channel, int index);
        public abstract int Record(Channel left, Channel right, long audioFileSamplePosition, int channelsSampleOffset, int sampleLength);
        public abstract bool IsRecording { get; }

        private double mLoopStartSample;
        public double LoopStartSample
        {
            get { return mLoopStartSample; }
            set
            {
                // A start at or past the end moves the end to start + 1; with end 0, setting start
                // 10 gives end 11.
                if (value < 0) throw new IndexOutOfRangeException();
                mLoopStartSample = value;
                if (value >= mLoopEndSample) LoopEndSample = value + 1;
            }
        }

        private double mLoopEndSample;
        public double LoopEndSample
        {
            get { return mLoopEndSample; }
            set
            {
                // The end may equal the start but may not be below it.
                if (value < mLoopStartSample) throw new IndexOutOfRangeException();
                mLoopEndSample = value;
            }
        }

        public event Action<int, int> OnRecordedChunk;

        public SampleInterpolationDescriptionBase SampleInterpolation
        {
            get;
            set;
        }

        public AudioFileDescription Description
        {
            get;
            private set;
        }

        public AudioBase(AudioFileDescription description)
        {
            ICOUNTER = new InstanceCounter(this);
            Description = description;

            // The defaults are linear interpolation and a 44100 source rate; WaveFile.OnLoad
            // replaces the rate with the file's own.
            SampleInterpolation = new SampleInterpolationDescription<LinearInterpolation>(2);
            SourceSampleRate = 44100;
        }

        public double Process(Channel left, Channel right, InterpolationState state, int interpolationId, double audioFileSamplePosition, double channelsSampleOffset, bool loop, double lastPitch, double pitch, double lastVolume, double volume, double lastPan, double pan)
        {
            // Renders up to the end of the left buffer; the other overload takes an explicit end
            // index instead.
            return ProcessMethod(left, right, state, interpolationId, audioFileSamplePosition, channelsSampleOffset, left.BufferSize, loop, lastPitch, pitch, lastVolume, volume, lastPan, pan);
        }

        public double Process(Channel left, Channel right, InterpolationState state, int interpolationId, double audioFileSamplePosition, double channelsSampleOffset, int sampleLength, bool loop, double lastPitch, double pitch, double lastVolume, double volume, double lastPan, double pan)
        {
            return ProcessMethod(left, right, state, interpolationId, audioFileSamplePosition, channelsSampleOffset, sampleLength, loop, lastPitch, pitch, lastVolume, volume, lastPan, pan);
        }

        /// <summary>
        /// Renders output indices from channelsSampleOffset up to length, reading from
        /// audioFileSamplePosition onward, and returns how far the source position moved.
        /// </summary>
        private double ProcessMethod(Channel left, Channel right, InterpolationState state, int interpolationId, double audioFileSamplePosition, double channelsSampleOffset, int length, bool loop, double lastPitch, double pitch, double lastVolume, double volume, double lastPan, double pan)
        {
            var interpolation = SampleInterpolation;

            // Volume is divided by 32767, so at volume 32767 a sample of 32767 comes out as 1.0.
            var lastVolumeA = lastVolume / 32767;

            // Ramps are spread over the rendered samples only, from channelsSampleOffset to
            // length.
            var stepVolume = ((volume / 32767 - lastVolumeA) / (length - (int)channelsSampleOffset));
            var stepPitch = SmoothHelper.GetStep(lastPitch, pitch, length - (int)channelsSampleOffset);
            var stepPan = SmoothHelper.GetStep(lastPan, pan, length - (int)channelsSampleOffset);
            // Moving the start back by step * offset makes the ramp equal the start value at i =
            // offset: length 256, offset 56 and volume 0 to 32767 give a step of 1/200, 0 at i 56
            // and 199/200 at i 255.
            lastVolumeA -= stepVolume * (int)channelsSampleOffset;
            lastPitch -= stepPitch * (int)channelsSampleOffset;

            double sourcePosition = audioFileSamplePosition;
            var endSample = (int)LoopEndSample;
            var loopLenght = mLoopEndSample - mLoopStartSample;

            double ret = 0;

            // Begin always primes interpolation slots 0 and 1 with a zero sample for this id;
            // otherwise a slot is primed only if it does not hold the id yet.
            if (state == InterpolationState.Begin)
            {
                interpolation.Process(0, 0, ref ret, 0, pitch, state, interpolationId);
                interpolation.Process(1, 0, ref ret, 0, pitch, state, interpolationId);
            }
            else
            {
                if (!interpolation.ContainsId(0, interpolationId))
                    interpolation.Process(0, 0, ref ret, 0, pitch, state, interpolationId);
                if (!interpolation.ContainsId(1, interpolationId))
                    interpolation.Process(1, 0, ref ret, 0, pitch, state, interpolationId);
            }


            if (loop)
            {
                var volumePanData = new StaticAlgorithms.VolumePanData(lastVolume, volume, lastPan, pan, length - (int)channelsSampleOffset);
                for (int i = (int)channelsSampleOffset; i < length; i++)
                {
                    // Wraps back into the loop: start 100, end 200 and position 205 give ((205 -
                    // 100) % 100) + 100 = 105.
                    if (sourcePosition >= mLoopEndSample)
                        sourcePosition = (((sourcePosition - mLoopStartSample) % loopLenght) + mLoopStartSample);


                    // The per-sample pitch is also the source step, so 1.0 plays at source speed
                    // and 2.0 skips every other source sample.
                    double cp = lastPitch + stepPitch * i;
                    double m = GetSample(0, (int)sourcePosition) * (lastVolumeA + stepVolume * i);

                    // With no right channel only the left one is rendered, and the pan step is
                    // skipped.
                    if (right != null)
                    {
                    
                        var m2 = GetSample(1, (int)sourcePosition) * (lastVolumeA + stepVolume * (i));
                        StaticAlgorithms.Process(ref m, ref m2, ref volumePanData);
                        interpolation.Process(1, m2, ref right.Samples[i], sourcePosition - (int)sourcePosition, cp, InterpolationState.Continue, interpolationId);
                    }

                    // The fractional part of the position is the interpolation's offset between
                    // two source samples.
                    interpolation.Process(0, m, ref left.Samples[i], sourcePosition - (int)sourcePosition, cp, InterpolationState.Continue, interpolationId);
                
                    sourcePosition += cp;
                }
            }
            else
            {
                var volumePanData = new StaticAlgorithms.VolumePanData(lastVolume, volume, lastPan, pan, length - (int)channelsSampleOffset);
                for (int i = (int)channelsSampleOffset; i < length; i++)
                {
                    // Without looping, rendering stops at the loop end and later output samples
                    // are left as they were.
                    if (sourcePosition >= endSample)
                        break;


                    double cp = lastPitch + stepPitch * i;
                    double m = GetSample(0, (int)sourcePosition) * (lastVolumeA + stepVolume * i);

                    if (right != null)
                    {

                        var m2 = GetSample(1, (int)sourcePosition) * (lastVolumeA + stepVolume * (i));
                        StaticAlgorithms.Process(ref m, ref m2, ref volumePanData);
                        interpolation.Process(1, m2, ref right.Samples[i], sourcePosition - (int)sourcePosition, cp, InterpolationState.Continue, interpolationId);
                    }

                    interpolation.Process(0, m, ref left.Samples[i], sourcePosition - (int)sourcePosition, cp, InterpolationState.Continue, interpolationId);

                    sourcePosition += cp;
                }
            }

            // End flushes both interpolation slots for this id after the block.
            if (state == InterpolationState.End)
            {
                var pitchB = pitch;
                interpolation.Process(0, 0, ref ret, 0, pitchB, state, interpolationId);
                interpolation.Process(1, 0, ref ret, 0, pitchB, state, interpolationId);
            }

            // Loop wraps are included, so with looping the result can be smaller than the sum of
            // the pitches.
            return sourcePosition - audioFileSamplePosition;
        }


        public virtual void FinishRecord()
        {
            // The base version only checks that the format can encode.
            if (!Description.SupportEncode)
                throw new NotSupportedException("EndRecord is not supported when SupportEncode is false.");
        }

        protected void RaiseRecordedChunk(int sampleStart, int sampleLength)
        {
            if (OnRecordedChunk != null)
                OnRecordedChunk.Invoke(sampleStart, sampleLength);
        }

        public double SourceSampleRate { get; set; }
    }
}
