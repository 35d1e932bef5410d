/*
 * Runs a SoundEngine offline for tests: buffers are produced only when Render pulls them, not on a
 * device clock. The rig wires a fixed two-bar 4/4 timeline, the offline driver as audio device and
 * a plugin manager that creates one test DSP class for both its synthesizer and effect entries.
 * That DSP plays a 0.25-amplitude sine per held MIDI key or scales its input by Gain, depending on
 * which engine path calls it. A static helper estimates pitch from zero crossings so tests can
 * check rendered or decoded audio.
 */
using System;
using System.Collections.Generic;
using SharpDepend;
using SharpDepend.Classes.Threading;
using SoundEngine3;
using SoundEngine3.AudioIO;
using SoundEngine3.AudioProcessing;
using SoundEngine3.DspPlugins;
using SoundEngine3.MIDI.Meta;
using SoundEngine3.SequenceContent;

namespace ValraVo.Tests.SoundEngine3
{
    /// <summary>A SoundEngine on an offline driver, with a plugin manager of test DSPs.</summary>
    sealed class EngineRig : IDisposable
    {
        public readonly OfflineDriver Driver = new OfflineDriver();
        public readonly TestDspManager Dsps = new TestDspManager();
        public readonly SoundEngine Engine;

        public EngineRig()
        {
            // The thread manager is global; it is set only when no earlier rig or test has set
            // one.
            if (Manager.ThreadManager == null) Manager.ThreadManager = new ThreadManager();
            // 960 ticks a quarter note and a cycle end of 960·8 ticks gives two 4/4 bars, which at
            // 120 BPM last 4 seconds.
            Engine = new SoundEngine(new DefaultTimeInfo { PpqResolution = 960, Tempo = 120, TimeSignatureNumerator = 4, TimeSignatureDenominator = 4, CycleEndPosition = 960 * 8 });
            // Engine failures are rethrown as exceptions instead of only being reported through
            // the event.
            Engine.OnCrash += e => throw e;
            // The driver must be registered before SetFirstPluginDevice, which picks the device it
            // offers.
            Engine.AudioManager.AddPluginManager(Driver);
            Engine.AudioManager.SetFirstPluginDevice();
            Engine.DspPluginManager.AddPlugin(Dsps);
        }

        /// <summary>
        /// The cast holds for infos from Dsps, whose manager creates only TestDsp instances.
        /// </summary>
        public TestDsp Create(DspPluginInfo info) => (TestDsp)Engine.DspPluginManager.CreateDspInstance(info);

        public void Dispose() => Engine.Dispose();

        /// <summary>Frequency from the upward zero crossings in [from, to).</summary>
        public static double Frequency(double[] x, int from, int to, double rate)
        {
            int first = -1, last = -1, count = 0;
            for (int i = from + 1; i < to; i++)
            {
                if (x[i - 1] < 0 && x[i] >= 0)
                {
                    if (first < 0) first = i;
                    last = i;
                    count++;
                }
            }
            // Cycles between the first and last upward crossing over the samples between them:
            // crossings at 10, 35 and 60 at 11025 Hz give 2·11025/50 = 441 Hz; with one crossing
            // this is 0/0, NaN, and with none it is an infinity.
            return (count - 1) * rate / (last - first);
        }
    }

    /// <summary>Audio driver that renders buffers on demand instead of on a device clock.</summary>
    sealed class OfflineDriver : BaseAudioDriver
    {
        /// <summary>
        /// Fixed rate and buffer size; minimum, maximum and preferred size all report Size, so the
        /// engine cannot choose another.
        /// </summary>
        public const int Rate = 44100, Size = 512;

        public OfflineDriver() : base("Offline") { AddSoundDevice(new SoundDevice("Offline", this, null)); }

        public override int MinimumBufferSize => Size;
        public override int MaximumBufferSize => Size;
        public override int PreferredBufferSize => Size;
        public override double SampleRate => Rate;
        public override int InputChannels => 0;
        public override int OutputChannels => 2;
        public override bool Started => false;

        public override void Initialize(int bufferSize, int sampleRate)
        {
            // Both arguments are ignored: the output is always 2 channels of Size samples at Rate,
            // announced through the change events.
            AudioOutput.SetChannels(2, Size);
            RaiseOnSampleRateChanged(Rate);
            RaiseOnOutputChannelChanged(2);
            RaiseOnBufferSizeChanged(Size, Size, Size);
        }

        public override void SetSoundDevice(SoundDevice soundDevice) { }
        public override void Start() { }
        public override void Stop() { }
        public override void Dispose() { }

        /// <summary>Pulls the given number of buffers and returns the left channel.</summary>
        public double[] Render(int buffers)
        {
            // Buffer b lands at b·512, so Render(4) returns 2048 left-channel samples.
            var left = new double[buffers * Size];
            for (int b = 0; b < buffers; b++)
            {
                // Cleared before each pull, then the engine fills AudioOutput synchronously inside
                // RaiseOnBufferUpdate.
                AudioOutput.Clear();
                RaiseOnBufferUpdate(AudioOutput);
                Array.Copy(AudioOutput.Channels[0].Samples, 0, left, b * Size, Size);
            }
            return left;
        }
    }

    /// <summary>As a synthesizer: one sine voice per held key. As an effect: multiplies by Gain.</summary>
    sealed class TestDsp : BaseDspPluginInstance
    {
        readonly BaseAudioBuffer mOutput;
        readonly List<MidiMessage> mEvents = new List<MidiMessage>();
        /// <summary>
        /// Per MIDI key 0–127: the sine phase in radians and whether the key is held.
        /// </summary>
        readonly double[] mPhases = new double[128];
        readonly bool[] mHeld = new bool[128];
        /// <summary>
        /// Set only by ChangeSampleRate; the phase step divides by it.
        /// </summary>
        double mRate;

        /// <summary>
        /// Used only on the effect path in Process; default 1 passes input through unchanged.
        /// </summary>
        public double Gain = 1;

        public TestDsp(SoundEngineContext context, DspPluginInfo info) : base(context, info)
        {
            SupportAudioProcessing = true;
            // Owned by this instance and reused every buffer; ChangeBufferSize gives it 2
            // channels.
            mOutput = new BaseAudioBuffer(this);
        }

        public override Version Version => new Version(1, 0);
        public override string PluginInfo => "Test DSP";
        public override void ChangeBufferSize(int bufferSize) => mOutput.SetChannels(2, bufferSize);
        public override void ChangeSampleRate(double sampleRate) => mOutput.SampleRate = mRate = sampleRate;
        public override void ChangeInputChannels(int channels) { }
        public override void ChangeOutputChannels(int channels) { }
        protected override void OnProcessEvents(List<MidiMessage> midiMessages) => mEvents.AddRange(midiMessages);

        public override void Process(BaseAudioBuffer input, BaseAudioBuffer output)
        {
            // Effect path: output channel c and sample i are input's times Gain, so input needs at
            // least as many channels and samples as output.
            for (int c = 0; c < output.Channels.Length; c++)
                for (int i = 0; i < output.Channels[c].Samples.Length; i++)
                    output.Channels[c].Samples[i] = input.Channels[c].Samples[i] * Gain;
        }

        public override BaseAudioBuffer OnProcessOutput()
        {
            double[] left = mOutput.Channels[0].Samples;
            int next = 0;
            for (int i = 0; i < left.Length; i++)
            {
                // Events are applied in list order once their DeltaFrame is reached; NoteOn holds
                // the key, any other status releases it, and both reset its phase to 0.
                for (; next < mEvents.Count && mEvents[next].DeltaFrame <= i; next++)
                {
                    MidiData data = mEvents[next].MidiData;
                    mHeld[data.Parameter1] = data.Status == MidiStatus.NoteOn;
                    mPhases[data.Parameter1] = 0;
                }
                left[i] = 0;
                for (int key = 0; key < 128; key++)
                {
                    if (!mHeld[key]) continue;
                    left[i] += 0.25 * Math.Sin(mPhases[key]);
                    // Step is 2π·f/rate with f = 440·2^((key−69)/12): key 69 plays 440 Hz, key 81
                    // 880 Hz, a step of about 0.0627 rad at 44100 Hz for key 69.
                    mPhases[key] += 2 * Math.PI * 440 * Math.Pow(2, (key - 69) / 12.0) / mRate;
                }
            }
            // Events whose DeltaFrame is past the buffer's last frame are dropped here, not
            // carried to the next buffer.
            mEvents.Clear();
            // The right channel is a copy of the left, so each voice sounds the same on both
            // sides.
            Array.Copy(left, mOutput.Channels[1].Samples, left.Length);
            return mOutput;
        }
    }

    /// <summary>
    /// Both entries create a TestDsp; Synth and Effect differ only in the type they report, and no
    /// instance has a window.
    /// </summary>
    sealed class TestDspManager : BaseDspPluginManager
    {
        public readonly DspPluginInfo Synth, Effect;

        public TestDspManager()
        {
            Synth = DspPluginInfo.CreateFromMemory(this, "Sine", DspType.Synthesizer);
            Effect = DspPluginInfo.CreateFromMemory(this, "Gain", DspType.Effect);
        }

        public override void RefreshDspList() { }
        protected override BaseDspPluginInstance OnCreateDspInstance(DspPluginInfo dspPlugin) => new TestDsp(SoundEngineContext, dspPlugin);
        protected override void OnRemovedDspInstance(BaseDspPluginInstance dsp) { }
        protected override BaseDspPluginInstanceHostWindow OnShowDspPluginInstance(object application, BaseDspPluginInstance dspPluginInstance) => null;
    }
}
