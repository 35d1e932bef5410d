/*
 * Times repeated calls to sound-processing routines so that different implementations of the same
 * work can be compared. Most tests come in pairs: one variant goes through native entry points,
 * such as the DllImport declarations and handle-based functions used here, and the other goes
 * through the engine's own types. A caller sets Test to choose the routine and then calls RunTest
 * with an iteration count. RunTest refills the shared work arrays, builds fresh buffers, reads
 * StopwatchManager.TickTime before and after the chosen loop and returns the difference. The work
 * arrays and the sin_i counter are fields shared by every test, so each run rewrites them before
 * the clock starts. The usual plugin processing members either do nothing or throw
 * NotSupportedException.
 */
using DefaultDspPluginsLib.Depricated;
using static SharpDepend.Manager;
using SoundEngine3;
using SoundEngine3.AudioContent;
using SoundEngine3.AudioProcessing;
using SoundEngine3.AudioProcessing.Filters;
using SoundEngine3.DspPlugins;
using SoundEngine3.MIDI.Meta;
using System;
using System.Runtime.InteropServices;
using PrireNex.DefaultDspPlugins.Effects;
using DefaultDspPlugins.Effects;
using RaltaTo.Core;
using RaltaTo.Core.DspPlugins;
using ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.Modules.HighLevel;

namespace DefaultDspPluginsLib.Synthesizers
{
    public class BenchmarkDsp : BaseDspPluginInstance, IBenchmarkDsp, INativeLib
    {
        RaltaToContext context;
        DspPluginInfo info;
        /// <summary>
        /// Entry points in the native library. They take plain arrays plus explicit counts, so
        /// every caller must pass counts that fit the arrays it hands over.
        /// </summary>
        [DllImport("PrireNexSoundEngineNativeLib.dll")]
        public static extern void Dsp_Common_ClearArray(double[] data, int index, int length);
        [DllImport("PrireNexSoundEngineNativeLib.dll")]
        public static extern bool Dsp_Common_HasAudio(double[] data, int length);
        [DllImport("PrireNexSoundEngineNativeLib.dll")]
        public static extern void Dsp_Common_Merge(double[] to, double[] from, int length, double volume);
        [DllImport("PrireNexSoundEngineNativeLib.dll")]
        public static extern void Dsp_Common_MixerChannel_Process(ref MixerChannel.MixerChannelProcessData data, double[] left, double[] right, double[] out_left, double[] out_right, int samples, double[] visualizeLeft, double[] visualizeRight);


        /// <summary>
        /// Benchmark block length. The constructor and several tests use the literal 1024 instead
        /// of this constant, so changing only this value would leave the work arrays at 1024 and
        /// make the lengths disagree.
        /// </summary>
        const int BUFFERSIZE = 1024;
        /// <summary>
        /// Integer work array that is passed, together with Pitch, to the equalizer's AddVisuals
        /// calls.
        /// </summary>
        int[] Integers;

        /// <summary>
        /// Fixed 1024-entry work arrays that every test reuses. RunTest refills them before timing,
        /// so a previous run that overwrote them cannot change the input of the next one.
        /// </summary>
        double[] Pitch;
        double[] Frequency;
        double[] Volyme;
        double[] Tune;
        double[] Waveform;
        double[] Output;
        double[] RunAndIdle;
        double[] buffer8;

        /// <summary>
        /// Scalars passed to the oscillator and LFO routines. variable1 is passed by ref, so its
        /// value can carry over from one iteration to the next. RunTest resets it to 0 and sets
        /// variable2 to 44100 on every run.
        /// </summary>
        double variable1;
        double variable2;

        public override string PluginInfo
        {
            get { return DspPluginInfo.DefaultPluginInfo; }
        }

        public override Version Version
        {
            get { return DspPluginInfo.DefaultVersion; }
        }

        /// <summary>
        /// Left empty, like the other Change members: the work arrays stay at 1024 entries whatever
        /// buffer size, channel count or sample rate the host reports.
        /// </summary>
        public override void ChangeBufferSize(int bufferSize)
        {

        }

        public override void ChangeInputChannels(int channels)
        {

        }

        public override void ChangeOutputChannels(int channels)
        {

        }

        public override void ChangeSampleRate(double sampleRate)
        {

        }

        /// <summary>
        /// Throws, as do Process and OnProcessEvents, so this instance cannot sit in a normal
        /// processing chain. Its work is done through RunTest and the helper methods below.
        /// </summary>
        public override BaseAudioBuffer OnProcessOutput()
        {
            throw new NotSupportedException();
        }

        public override void Process(BaseAudioBuffer input, BaseAudioBuffer output)
        {
            throw new NotSupportedException();
        }

        protected override void OnProcessEvents(System.Collections.Generic.List<MidiMessage> midiMessages)
        {
            throw new NotSupportedException();
        }

        public void ClearAudio(double[] samples, int offset, int length)
        {
            // Clears only the range offset to offset + length, so the caller must keep that range
            // inside the array.
            Dsp_Common_ClearArray(samples, offset, length);
        }

        public bool HasAudio(double[] samples)
        {
            // Checks the whole array, because the count passed is samples.Length.
            return Dsp_Common_HasAudio(samples, samples.Length);
        }

        public void Merge(double[] to, double[] from, double volume)
        {
            // Uses from.Length as the count, so to must be at least as long as from.
            Dsp_Common_Merge(to, from, from.Length, volume);
        }

        public void MixerChannel_Process(ref MixerChannel.MixerChannelProcessData data, double[] left, double[] right, double[] out_left, double[] out_right, int samples, double[] visual_left, double[] visual_right)
        {
            // Direct pass-through: the caller's sample count and visual arrays go to the native
            // routine unchanged.
            Dsp_Common_MixerChannel_Process(ref data, left, right, out_left, out_right, samples, visual_left, visual_right);
        }

        /// <summary>
        /// Allocates each work array once. RunTest reuses these arrays, while it creates its audio
        /// buffers anew on every run.
        /// </summary>
        public BenchmarkDsp(RaltaToContext context, DspPluginInfo info) : base(context.SoundEngine.SoundEngineContext, info)
        {
            this.context = context;
            this.info = info;

            Integers = new int[1024];
            Pitch = new double[1024];
            Frequency = new double[1024];
            Volyme = new double[1024];
            Tune = new double[1024];
            Waveform = new double[1024];
            Output = new double[1024];
            RunAndIdle = new double[1024];
            buffer8 = new double[1024];
        }

        /// <summary>
        /// Running sample index for WriteSinus. It is kept across calls, so consecutive buffers
        /// continue one sine curve instead of each starting again at zero.
        /// </summary>
        int sin_i = 0;

        private void WriteSinus(double[] buffer)
        {
            // Example: after sin_i is reset, a first 1024-entry buffer gets sin(0) through
            // sin(1.023) and the next buffer starts at sin(1.024). The 0.001 step gives about 6283
            // samples per full cycle.
            for (int i = 0; i < buffer.Length; i++) buffer[i] = Math.Sin(sin_i++ * 0.001);
        }

        private void WriteRunAndIdle(double[] buffer)
        {
            bool ex = false;

            for (int i = 0; i < buffer.Length; i++)
            {
                // Toggles at every multiple of 100, starting at i = 0. Entries 0–99 are therefore
                // 1, entries 100–199 are 0, and so on; for 1024 entries the last run, 1000–1023,
                // is 1.
                if (i % 100 == 0) ex = !ex;

                if (ex) buffer[i] = 1;
                else buffer[i] = 0;
            }
        }

        private void WriteValue(double[] buffer, double value)
        {
            for (int i = 0; i < buffer.Length; i++) buffer[i] = value;
        }

        public BenchmarkTest Test { get; set; }

        public bool SupportNativeLib
        {
            get
            {
                // Follows NativeSoundEngineDllImport.UseNativeProcessing; RunTest reads this to
                // turn down the native variants.
                return NativeSoundEngineDllImport.UseNativeProcessing;
            }
        }

        /// <summary>
        /// Returns the TickTime difference around count iterations of the routine chosen by Test,
        /// or -1 from the check below. A Test value that matches no case times an empty span. With
        /// count at zero or below the loops are skipped, but setup inside the switch, such as
        /// creating and deleting native handles, still runs and is timed.
        /// </summary>
        public double RunTest(int count)
        {
            // The native variant of each pair comes first; it is not available (-1) where the
            // native library does not serve it.
            if ((int)Test % 2 == 0 && !SupportNativeLib)
                return -1;

            // Reset so that the sine fills below are the same on every run. Their order sets each
            // starting point: Waveform starts at index 0, Output at 1024 and buffer8 at 2048. With
            // 1024-sample buffers, buffer1 then starts at 3072 and buffer2 at 4096.
            sin_i = 0;

            WriteValue(Pitch, 54);
            WriteValue(Frequency, 3000);
            WriteValue(Volyme, 0.8);
            WriteValue(Tune, 0);
            WriteSinus(Waveform);
            WriteSinus(Output);
            WriteRunAndIdle(RunAndIdle);
            WriteSinus(buffer8);

            variable1 = 0;
            variable2 = 44100;

            // Three one-channel buffers are built on each run before the clock is read, so
            // allocation is not timed. buffer_empty gets no content written here.
            BaseAudioBuffer buffer1 = new BaseAudioBuffer(this);
            buffer1.SetChannels(1);
            buffer1.SetBufferSize(BUFFERSIZE);

            WriteSinus(buffer1.Channels[0].Samples);

            BaseAudioBuffer buffer2 = new BaseAudioBuffer(this);
            buffer2.SetChannels(1);
            buffer2.SetBufferSize(BUFFERSIZE);

            WriteSinus(buffer2.Channels[0].Samples);

            BaseAudioBuffer buffer_empty = new BaseAudioBuffer(this);
            buffer_empty.SetChannels(1);
            buffer_empty.SetBufferSize(BUFFERSIZE);

            // The clock starts here. Everything inside the switch, including struct setup and
            // handle creation, counts toward the result.
            double currentMS = StopwatchManager.TickTime;

            switch (Test)
            {
                // Both merge variants reuse buffer1 as the target and buffer2 as the source at
                // volume 0.7 on every iteration. They differ only in whether the native wrapper or
                // BaseAudioBuffer.Merge does the work.
                case BenchmarkTest.BufferMergeNonStatic:
                    for (int i = 0; i < count; i++)
                    {
                        Merge(buffer1.Channels[0].Samples, buffer2.Channels[0].Samples, 0.7);
                    }
                    break;
                case BenchmarkTest.BufferMergeStatic:
                    for (int i = 0; i < count; i++)
                    {
                        buffer1.Merge(buffer2, 0.7);
                    }
                    break;
                // Calls the DllImport function directly, skipping the HasAudio wrapper, on
                // buffer_empty's samples. The paired case calls buffer_empty.HasAudio() instead.
                case BenchmarkTest.HasAudioNativeStatic:
                    for (int i = 0; i < count; i++)
                    {
                        Dsp_Common_HasAudio(buffer_empty.Channels[0].Samples, buffer_empty.Channels[0].Samples.Length);
                    }
                    break;
                case BenchmarkTest.HasAudioStatic:
                    for (int i = 0; i < count; i++)
                    {
                        buffer_empty.HasAudio();
                    }
                    break;
                // Clears all eight work arrays on each iteration: through the native wrapper here
                // and through Array.Clear in the next case. The arrays stay cleared until the next
                // RunTest refills them.
                case BenchmarkTest.NativeClearNonStatic:
                    for (int i = 0; i < count; i++)
                    {
                        ClearAudio(this.Pitch, 0, Pitch.Length);
                        ClearAudio(this.Frequency, 0, Frequency.Length);
                        ClearAudio(this.Volyme, 0, Volyme.Length);
                        ClearAudio(this.Tune, 0, Tune.Length);
                        ClearAudio(this.Waveform, 0, Waveform.Length);
                        ClearAudio(this.Output, 0, Output.Length);
                        ClearAudio(this.RunAndIdle, 0, RunAndIdle.Length);
                        ClearAudio(this.buffer8, 0, buffer8.Length);
                    }
                    break;
                case BenchmarkTest.NativeClearStatic:
                    for (int i = 0; i < count; i++)
                    {
                        Array.Clear(this.Pitch, 0, Pitch.Length);
                        Array.Clear(this.Frequency, 0, Frequency.Length);
                        Array.Clear(this.Volyme, 0, Volyme.Length);
                        Array.Clear(this.Tune, 0, Tune.Length);
                        Array.Clear(this.Waveform, 0, Waveform.Length);
                        Array.Clear(this.Output, 0, Output.Length);
                        Array.Clear(this.RunAndIdle, 0, RunAndIdle.Length);
                        Array.Clear(this.buffer8, 0, buffer8.Length);
                    }
                    break;
                case BenchmarkTest.MixerChannelNonStatic:
                    {
                        // Both mixer variants use identical settings. With a 1024-sample buffer,
                        // m_offset is 1024 / 1024 = 1. buffer1 fills both left and right input,
                        // buffer2 both outputs, and Pitch and Frequency take the visual data, with
                        // VisualatorAudio_Length set to match their length.
                        int samples = buffer1.Channels[0].Samples.Length;

                        MixerChannel.MixerChannelProcessData data = new MixerChannel.MixerChannelProcessData();
                        data.mCurrentPan = 0.5d;
                        data.mCurrentVolyme = 0.5d;
                        data.mOldPan = 0.6d;
                        data.mOldVolyme = 0.6d;
                        data.Mute = false;
                        data.m_offset = samples / Pitch.Length;
                        data.Pan = 0.5d;
                        data.VisualatorAudio_Length = Pitch.Length;

                        for (int i = 0; i < count; i++)
                            Dsp_Common_MixerChannel_Process(ref data, buffer1.Channels[0].Samples, buffer1.Channels[0].Samples
    , buffer2.Channels[0].Samples, buffer2.Channels[0].Samples, samples, Pitch, Frequency);
                    }
                    break;
                case BenchmarkTest.MixerChannelStatic:
                    {
                        // Same setup as the native mixer case, so the two timings differ only in
                        // the routine called.
                        int samples = buffer1.Channels[0].Samples.Length;

                        MixerChannel.MixerChannelProcessData data = new MixerChannel.MixerChannelProcessData();
                        data.mCurrentPan = 0.5d;
                        data.mCurrentVolyme = 0.5d;
                        data.mOldPan = 0.6d;
                        data.mOldVolyme = 0.6d;
                        data.Mute = false;
                        data.m_offset = samples / Pitch.Length;
                        data.Pan = 0.5d;
                        data.VisualatorAudio_Length = Pitch.Length;

                        for (int i = 0; i < count; i++)
                            MixerChannel.Process(ref data, buffer1.Channels[0].Samples, buffer1.Channels[0].Samples
    , buffer2.Channels[0].Samples, buffer2.Channels[0].Samples, samples, Pitch, Frequency);
                    }
                    break;
                case BenchmarkTest.FreeEqualizerNonStatic:
                    {
                        // The native handle is created once before the loop and deleted after it,
                        // both inside the timed span. Both equalizer variants call SetBiquad,
                        // AddVisuals and Process on every iteration with the same arguments, so
                        // each iteration repeats the whole sequence.
                        IntPtr ptr = Effects.FreeEqualizer.Effect_FreeEqualizer_CreateFilterBiquad();

                        for (int i = 0; i < count; i++)
                        {
                            Effects.FreeEqualizer.Effect_FreeEqualizer_SetBiquad(ptr, (int)BiquadType.Bandpass, 8000, 0.5, 0.9, 44100);
                            Effects.FreeEqualizer.Effect_FreeEqualizer_AddVisuals(ptr, Pitch, Pitch.Length, Integers, Integers.Length, 1024);
                            Effects.FreeEqualizer.Effect_FreeEqualizer_Process(ptr, Waveform.Length, Waveform, Output);
                        }

                        Effects.FreeEqualizer.Effect_FreeEqualizer_DeleteFilterBiquad(ptr);
                    }
                    break;
                case BenchmarkTest.FreeEqualizerStatic:
                    {
                        // Managed filter object. It needs no explicit delete, unlike the native
                        // handle above, so that cost is absent from this variant.
                        FilterBiquad biquad = new FilterBiquad();
                        for (int i = 0; i < count; i++)
                        {
                            biquad.SetBiquad(BiquadType.Bandpass, 8000, 0.5, 0.9, 44100);
                            biquad.AddVisuals(Pitch, Integers, 1024);
                            biquad.Process(Waveform, Output);
                        }
                    }
                    break;
                case BenchmarkTest.OscilatorNonStatic:
                    for (int i = 0; i < count; i++)
                    {
                        // Both oscillator variants pass the same fixed 1024 counts and the same
                        // arrays. Because variable1 goes by ref, a later iteration may start from
                        // the value the previous one left behind.
                        OscilatorModule.Common_Modulizer_Oscilator_Process(1024, 1024, ref variable1, Pitch, Frequency, Volyme, Tune, Waveform, Output, RunAndIdle, buffer8, variable2);
                    }
                    break;
                case BenchmarkTest.OscilatorStatic:
                    for (int i = 0; i < count; i++)
                    {
                        Common_Modulizer_Oscilator.Process(1024, 1024, ref variable1, Pitch, Frequency, Volyme, Tune, Waveform, Output, RunAndIdle, buffer8, variable2);
                    }
                    break;
                case BenchmarkTest.LFONonStatic:
                    for (int i = 0; i < count; i++)
                    {
                        // Both LFO variants reuse variable1 and variable2 and pass the same
                        // constants 0, 0 and 130, with the arrays in the same order.
                        LFOModule.Common_Modulizer_LFO_Process(1024, 1024, ref variable1, 0, 0, 130, Tune, Volyme, Pitch, Waveform, Output, variable2);
                    }
                    break;
                case BenchmarkTest.LFOStatic:
                    for (int i = 0; i < count; i++)
                    {
                        Common_Modulizer_LFO.Process(1024, 1024, ref variable1, 0, 0, 130, Tune, Volyme, Pitch, Waveform, Output, variable2);
                    }
                    break;
                case BenchmarkTest.SidechainNonStatic:
                    {
                        // Setup runs once before the loop with the same values as the managed
                        // variant. The native Process is given BUFFERSIZE explicitly, while the
                        // managed call takes no count.
                        IntPtr ptr = Sidechaining.Effect_SideChaining_Create();

                        Sidechaining.Effect_SideChaining_Setup(ptr, 1.0, 0.0999, 0.2, 0, 20353);

                        for (int i = 0; i < count; i++)
                        {
                            // Waveform fills the first two array arguments and Output the last
                            // two, in both sidechain variants.
                            Sidechaining.Effect_SideChaining_Process(ptr, 0, BUFFERSIZE, Waveform, Waveform, Output, Output);
                        }

                        Sidechaining.Effect_SideChaining_Delete(ptr);
                    }
                    break;
                case BenchmarkTest.SidechainStatic:
                    {
                        // Managed counterpart of the sidechain handle, with no delete step.
                        Effect_SideChaining sidechaining = new Effect_SideChaining();

                        sidechaining.Setup(1.0, 0.0999, 0.2, 0, 20353);

                        for (int i = 0; i < count; i++)
                        {
                            sidechaining.Process(0, Waveform, Waveform, Output, Output);
                        }
                    }
                    break;
                case BenchmarkTest.DistortionNonStatic:
                    {
                        // Both distortion variants build the same data, with Channels 2 and Length
                        // 1024, and run on the same four work arrays: Pitch, Frequency, Volyme and
                        // Tune.
                        Distortion.DistortionData data = new Distortion.DistortionData();
                        data.Channels = 2;
                        data.Dist = 0.5;
                        data.Length = 1024;
                        data.Output = 0.5;

                        for (int i = 0; i < count; i++)
                        {
                            Distortion.Effect_Distortion_Process(ref data, Pitch, Frequency, Volyme, Tune);
                        }
                    }
                    break;
                case BenchmarkTest.DistortionStatic:
                    {
                        Distortion.DistortionData data = new Distortion.DistortionData();
                        data.Channels = 2;
                        data.Dist = 0.5;
                        data.Length = 1024;
                        data.Output = 0.5;

                        for (int i = 0; i < count; i++)
                        {
                            Effect_Distortion.Process(ref data, Pitch, Frequency, Volyme, Tune);
                        }
                    }
                    break;
                case BenchmarkTest.ReverbNonStatic:
                    {
                        // Both reverb variants use a ReverbData of two channels and Length 1024.
                        // The native variant keeps its state behind a handle created and deleted
                        // around the loop; the managed variant uses an Effect_Reverb instance.
                        Reverb.ReverbData data = new Reverb.ReverbData();
                        data.channels = 2;
                        data.Length = 1024;

                        IntPtr ptr = Reverb.Effect_Reverb_Create();

                        for (int i = 0; i < count; i++)
                        {
                            Reverb.Effect_Reverb_Process(ptr, ref data, Pitch, Frequency, Volyme, Tune);
                        }

                        Reverb.Effect_Reverb_Delete(ptr);
                    }
                    break;
                case BenchmarkTest.ReverbStatic:
                    {
                        Effect_Reverb reverb = new Effect_Reverb();
                        Reverb.ReverbData data = new Reverb.ReverbData();
                        data.channels = 2;
                        data.Length = 1024;

                        for (int i = 0; i < count; i++)
                        {
                            reverb.Process(ref data, Pitch, Frequency, Volyme, Tune);
                        }
                    }
                    break;

                case BenchmarkTest.CompressorNonStatic:
                    {
                        // The compressor settings are repeated field for field in the managed
                        // case, so both variants run with identical parameters. n matches the
                        // 1024-entry arrays.
                        Compressor.CompressorData data = new Compressor.CompressorData();
                        data.env = 0;
                        data.inputGain = 0.5;
                        data.n = 1024;
                        data.outputGain = 0.5;
                        data.slope = 0.5;
                        data.sr = 44100;
                        data.tatt = 0.5;
                        data.threshold = 0.5;
                        data.tla = 0.5;
                        data.trel = 0.5;
                        data.twnd = 0.5;

                        for (int i = 0; i < count; i++)
                        {
                            // Waveform fills the first two array arguments and Output the last
                            // two, in the same order as the managed call.
                            Compressor.Effect_Compressor_Process(ref data, Waveform, Waveform, Output, Output);
                        }
                    }
                    break;
                case BenchmarkTest.CompressorStatic:
                    {
                        Compressor.CompressorData data = new Compressor.CompressorData();
                        data.env = 0;
                        data.inputGain = 0.5;
                        data.n = 1024;
                        data.outputGain = 0.5;
                        data.slope = 0.5;
                        data.sr = 44100;
                        data.tatt = 0.5;
                        data.threshold = 0.5;
                        data.tla = 0.5;
                        data.trel = 0.5;
                        data.twnd = 0.5;

                        for (int i = 0; i < count; i++)
                        {
                            Effect_Compressor.Process(ref data, Waveform, Waveform, Output, Output);
                        }
                    }
                    break;
            }

            // The clock stops after the switch. The result is in whatever units
            // StopwatchManager.TickTime uses.
            double currentMS2 = StopwatchManager.TickTime;
            return currentMS2 - currentMS;
        }
    }
}
