/*
 * Builds a script for a DSP plugin whose starting text is a sine generator. The constructor passes
 * the application and file path to the Script base, registers the engine types and the three named
 * objects the text relies on, stores the text in StartupScriptDocument and ends with ApplyCode. In
 * the text, incoming MIDI is queued during ProcessEvents and turned into sine output during
 * ProcessOutput. ProcessOutput hands back the same internal buffer object on every call.
 */
using SoundEngine3.DspPlugins;
using SoundEngine3.DspPlugins.Meta;
namespace ValraVo.Scripts.BaseScript
{
    /// <summary>
    /// DspType is a plain auto-property with no checks, and the constructor leaves it at its
    /// default.
    /// </summary>
    public class DspScript : Script
    {
        private IValraVoApplication mApplication;

        /// <summary>
        /// Gets or sets the dsp type.
        /// </summary>
        /// <value>
        /// The type of the DSP.
        /// </value>
        public DspType DspType { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="DspScript" /> class.
        /// </summary>
        /// <param name="application">Application.</param>
        public DspScript(IValraVoApplication application, string filePath)
            : base(application, filePath)
        {
            mApplication = application;
            // Each registered type matches one the template text names. When the template is
            // edited to use another engine type, that type is registered here in the same way.
            RegisterType(typeof(IValraVoApplication));
            // Program is used by the template's GetPrograms, which returns an empty array, in line
            // with ProgramCount returning 0.
            RegisterType(typeof(SoundEngine3.DspPlugins.Meta.Program));
            // ProcessOutput branches on the channel count. With exactly one channel it writes that
            // channel. With two or more it writes the same sine into channels 0 and 1 only,
            // bounded by channel 0's BufferSize. With none, queued notes are removed without any
            // output.
            RegisterType(typeof(SoundEngine3.AudioProcessing.Channel));
            // The template creates its one BaseAudioBuffer in the DspPlugin constructor through
            // ZDebug.CreateAudioBuffer. After that it only reshapes the buffer through SetChannels
            // and SetBufferSize, so ProcessOutput keeps returning that same object.
            RegisterType(typeof(SoundEngine3.AudioProcessing.BaseAudioBuffer));
            // ProcessOutput takes DeltaFrame as the first frame to write and MidiData.Parameter1
            // as the note. The sine argument is s / (note + 1): note 63 gives s / 64, one period
            // every 2π·64, about 402 frames. A message with DeltaFrame 100 in a 256-frame buffer
            // fills frames 100 to 255 and leaves 0 to 99 at the zero the clearing loop wrote.
            RegisterType(typeof(SoundEngine3.MIDI.Meta.MidiMessage));
            RegisterType(typeof(SoundEngine3.DspPlugins.Meta.ParameterProperties));
            // ObjectList holds boxed MidiMessage and OngoingSample values. Because OngoingSample
            // is a struct, the template casts it out, changes the copy and must store it back with
            // mOngoingSamples[i] = sample for the change to stick.
            RegisterType(typeof(ValraVo.DspPlugins.Classes.ObjectList));
            // MidiStatus.NoteOn is the only status ProcessEvents keeps. Every other status is
            // ignored and never reaches the output.
            RegisterType(typeof(SoundEngine3.MIDI.Meta.MidiStatus));

            // These three names match the globals listed at the top of the template. Its
            // ReCreateBuffer reads Core.SoundEngine.AudioManager for the channel count and
            // preferred buffer size, so renaming "Core" here means renaming it in the template
            // too. ZDebug, also listed there, is not registered in this constructor.
            RegisterInstance("Sequencer", application.Core.ZSController);
            RegisterInstance("Time", application.Core.Time);
            RegisterInstance("Core", application.Core);

            // Default plugin template. The Script class forwards every static call to one static
            // DspPlugin that only Main creates, so Main must come before any other static member. In
            // DspPlugin, ProcessEvents queues only NOTE_ON messages. ProcessOutput zeroes every
            // channel first. It then turns each queued message into an OngoingSample that starts
            // at the message's DeltaFrame and writes from that frame to the end of the buffer.
            // Process always throws NotSupportedException, so only the output path can be driven.
            // ChangeBufferSize resizes each channel to the preferred size. ReCreateBuffer takes
            // the channel count and buffer size from the audio manager, not from the method's
            // arguments. Changing the signature of any forwarded method means changing both
            // classes.
            StartupScriptDocument = @"
using System;
using SoundEngine3;
using SoundEngine3.AudioProcessing;
using SoundEngine3.DspPlugins;
using SoundEngine3.DspPlugins.Meta;
using SoundEngine3.MIDI.Meta;
using ValraVo.DspPlugins.Classes;

// Global variables:
// Sequencer
// Time
// ZDebug
// Core

public struct OngoingSample
{
	public static readonly OngoingSample Default = new OngoingSample();

	public double StartSample;
	public bool Running;
	public byte Note;
	public long ProcessedSamples;
}

public class DspPlugin
{
    //private List<Program> mPrograms;
    private BaseAudioBuffer m_internal_output;
    private ObjectList mMidiMessages; // MidiMessage[]
    private ObjectList mOngoingSamples; // OngoingSample[]

    public float Volyme = 1;

    public DspPlugin()
    {
        //mPrograms = new List<Program>(0);

        mMidiMessages = new ObjectList();
        mOngoingSamples = new ObjectList();

        m_internal_output = (BaseAudioBuffer)ZDebug.CreateAudioBuffer();

        // Create all parameters.
        CreateParameters();

        ReCreateBuffer();
    }
    /// <summary>
    /// Create all parameters for this dsp.
    /// </summary>
    private void CreateParameters()
    {
        Volyme = 1.0f;

        int index = 0;

        //// Volyme.
        //ParameterPropertiesDirect volyme = new ParameterPropertiesDirect(this, index++);
        //volyme.Label = ""Volyme"";
        //volyme.DirectGet += delegate() { return Volyme; };
        //volyme.DirectSet += delegate(float value) { Volyme = value; };
        //volyme.OnValueChanged += delegate(ParameterProperties parameter) { parameter.Display = Volyme.ToString(); };
        //AddParameter(volyme);
    }

    public int GetMidiInputChannelCount()
    {
        ZDebug.WriteLine(""GetMidiInputChannelCount() called."");
        return 0;
    }

    public int GetMidiOutputChannelCount()
    {
        ZDebug.WriteLine(""GetMidiOutputChannelCount() called."");
        return 0;
    }

    public int GetPluginTypeVersion()
    {
        ZDebug.WriteLine(""GetPluginTypeVersion() called."");
        return 1;
    }

    public int GetVendorVersion()
    {
        ZDebug.WriteLine(""GetVendorVersion() called."");
        return 1;
    }

    public string GetVendorString()
    {
        ZDebug.WriteLine(""GetVendorString() called."");
        return ""Script dsp"";
    }

    public int ProgramCount()
    {
        ZDebug.WriteLine(""ProgramCount() called."");
        return 0;
    }

    public Program[] GetPrograms()
    {
        ZDebug.WriteLine(""GetPrograms() called."");
        return new Program[0];
    }

    public void CreateProcessOutputAvailable()
    {
        ZDebug.WriteLine(""CreateProcessOutputAvailable() called."");
    }

    public object CreateNativeDspPluginContext()
    {
        ZDebug.WriteLine(""CreateNativeDspPluginContext() called."");
        return null;
    }

    public void Process(BaseAudioBuffer input, BaseAudioBuffer output)
    {
        ZDebug.WriteLine(""Process("" + input + "", "" + output + "") called."");
        throw new NotSupportedException(""AudioSampler only support ProcessOutput()."");
    }

    public BaseAudioBuffer ProcessOutput()
    {
        foreach (Channel channel in m_internal_output.Channels)
        {
            for (int i = channel.BufferSize - 1; i >= 0; i--)
            {
                channel.Samples[i] = 0;
            }
        }

        if (mMidiMessages.Count > 0)
        {
            for (int i = mMidiMessages.Count - 1; i >= 0; i--)
            {
                MidiMessage message = (MidiMessage)mMidiMessages[i];

                OngoingSample ongoingSample = OngoingSample.Default;

                ongoingSample.StartSample = message.DeltaFrame;
                ongoingSample.Running = true;
                ongoingSample.Note = message.MidiData.Parameter1;

                mOngoingSamples.Add(ongoingSample);
            }

            mMidiMessages.Clear();
        }

        if (mOngoingSamples.Count > 0)
        {
            for (int i = mOngoingSamples.Count - 1; i >= 0; i--)
            {
                OngoingSample sample = (OngoingSample)mOngoingSamples[i];

                int size = 0;

                // If Mono.
                if (m_internal_output.Channels.Length == 1)
                {
                    Channel mono = m_internal_output.Channels[0];

                    for (int s = (int)sample.StartSample; s < mono.BufferSize; s++)
                    {
                        mono.Samples[s] = Math.Sin(s / (sample.Note + 1.0)) * Volyme;
                    }
                    //size = mAudioFile.Process(mono, null, sample.ProcessedSamples, (int)sample.StartSample, 0, sample.Note, sample.Note);
                }
                // If Stereo.
                else if (m_internal_output.Channels.Length > 1)
                {
                    Channel left = m_internal_output.Channels[0];
                    Channel right = m_internal_output.Channels[1];

                    for (int s = (int)sample.StartSample; s < left.BufferSize; s++)
                    {
                        left.Samples[s] = Math.Sin(s / (sample.Note + 1.0)) * Volyme;
                        right.Samples[s] = Math.Sin(s / (sample.Note + 1.0)) * Volyme;
                    }
                    //size = mAudioFile.Process(left, right, sample.ProcessedSamples, (int)sample.StartSample, 0, sample.Note, Volyme);
                }

                // Check if we have reach the end.
                if (size == 0)
                {
                    mOngoingSamples.RemoveAt(i);
                    continue;
                }

                sample.StartSample = 0;
                sample.ProcessedSamples += size;

                mOngoingSamples[i] = sample;
            }
        }

//Channel left2 = m_internal_output.Channels[0];
//Channel right2 = m_internal_output.Channels[1];
//
//for (int s = (int)sample.StartSample; s < left2.BufferSize; s++)
//{
//    left2.Samples[s] = Math.Sin(hej++ * 0.06);
//    right2.Samples[s] = Math.Sin(hej2++ * 0.05);
//}
//ZDebug.WriteLine(hej.ToString());
//
        return m_internal_output;
    }
//int hej = 0;
//int hej2 = 0;

    public void Dispose()
    {
        ZDebug.WriteLine(""Dispose() called."");
    }

    public void ProcessEvents(MidiMessage[] midiMessages)
    {
        ZDebug.WriteLine(""ChangeSampleRate("" + midiMessages + "") called."");

        foreach (MidiMessage data in midiMessages)
        {
            // Only process note on status.
            if (data.MidiData.Status == MidiStatus.NoteOn)
            {
                mMidiMessages.Add(data);
            }
        }
    }

    public void ChangeBufferSize(int min, int max, int preferred)
    {
        ZDebug.WriteLine(""ChangeBufferSize("" + min + "", "" + max + "", "" + preferred + "") called."");

        foreach (Channel channel in m_internal_output.Channels)
        {
            channel.SetBufferSize(preferred);
        }
    }

    public void ChangeSampleRate(double sampleRate)
    {
        ZDebug.WriteLine(""ChangeSampleRate("" + sampleRate + "") called."");

        m_internal_output.SampleRate = sampleRate;
    }

    public void ChangeInputChannels(int channels)
    {
        ZDebug.WriteLine(""ChangeInputChannels("" + channels + "") called."");
    }

    public void ChangeOutputChannels(int channels)
    {
        ZDebug.WriteLine(""ChangeOutputChannels("" + channels + "") called."");

        ReCreateBuffer();
    }

    private void ReCreateBuffer()
    {
        int bufferSize = Core.SoundEngine.AudioManager.PreferredBufferSize;
        int outputChannels = Core.SoundEngine.AudioManager.OutputChannels;

        m_internal_output.SetChannels(outputChannels, bufferSize);
    }
}

class Script
{
    public static int GetMidiInputChannelCount()
    {
        return Dsp.GetMidiInputChannelCount();
    }

    public static int GetMidiOutputChannelCount()
    {
        return Dsp.GetMidiOutputChannelCount();
    }

    public static int GetPluginTypeVersion()
    {
        return Dsp.GetPluginTypeVersion();
    }

    public static int GetVendorVersion()
    {
        return Dsp.GetVendorVersion();
    }

    public static string GetVendorString()
    {
        return Dsp.GetVendorString();
    }

    public static int ProgramCount()
    {
        return Dsp.ProgramCount();
    }

    public static Program[] GetPrograms()
    {
        return Dsp.GetPrograms();
    }

    public static void CreateProcessOutputAvailable()
    {
        Dsp.CreateProcessOutputAvailable();
    }

    public static object CreateNativeDspPluginContext()
    {
        return Dsp.CreateNativeDspPluginContext();
    }

    public static void Process(BaseAudioBuffer input, BaseAudioBuffer output)
    {
        Dsp.Process(input, output);
    }

    public static BaseAudioBuffer ProcessOutput()
    {
        return Dsp.ProcessOutput();
    }

    public static void Dispose()
    {
        Dsp.Dispose();
    }

    public static void ProcessEvents(MidiMessage[] midiMessages)
    {
        Dsp.ProcessEvents(midiMessages);
    }

    public static void ChangeBufferSize(int min, int max, int preferred)
    {
        Dsp.ChangeBufferSize(min, max, preferred);
    }

    public static void ChangeSampleRate(double sampleRate)
    {
        Dsp.ChangeSampleRate(sampleRate);
    }

    public static void ChangeInputChannels(int channels)
    {
        Dsp.ChangeInputChannels(channels);
    }

    public static void ChangeOutputChannels(int channels)
    {
        Dsp.ChangeOutputChannels(channels);
    }

    private static DspPlugin Dsp; 

	public void Main(ScriptContext context)
	{
        Dsp = new DspPlugin();
		ZDebug.WriteLine(""Dsp created to be used in host."");
	}
}";

            // Called last, once the registrations and StartupScriptDocument are in place. In the
            // template's ProcessOutput, size starts at 0 and the active code never changes it, so
            // each OngoingSample is removed in the call that renders it. Writes use = rather than
            // +=, so where notes overlap, the one handled last in the downward loop, at the lowest
            // index, is what stays in the buffer.
            ApplyCode();
        }
    }
}
