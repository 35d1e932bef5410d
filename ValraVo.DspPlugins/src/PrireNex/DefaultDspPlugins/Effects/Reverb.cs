/*
 * Adds reverberation through a managed Effect_Reverb and, when native processing or benchmarking
 * is on at construction, through a native instance reached by a handle. Six settings (room size,
 * damping, wet, dry, width and mode) are stored in fields. Each property setter stores its value
 * and calls Update, which sends all six to both engines at once. Process hands the two stereo
 * channels and a small ReverbData block to whichever engine the flags select, and times both
 * engines when benchmarking. Buffer-size and sample-rate changes clear the reverb state in both
 * engines, and the finalizer frees the native instance.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using SoundEngine3.AudioContent;
using SoundEngine3.AudioProcessing;
using SoundEngine3.DspPlugins;
using SoundEngine3.DspPlugins.Meta;
using SoundEngine3.MIDI.Meta;

using RaltaTo.Core;
using RaltaTo.Core.DspPlugins;
using RaltaTo.Core.Utils;
using RaltaTo.DspPlugins;

using DefaultDspPluginsLib;
using DefaultDspPluginsLib.Depricated;

namespace PrireNex.DefaultDspPlugins.Effects
{
    /// <summary>
    /// Represents an effects description class, which is used to provide information to PrireNex about the plugin: name, type, etc.
    /// </summary>
    public class ReverbDescription : IDspPlugin
    {
        /// <summary>
        /// Returns a DSP plugin info, which is used to initialize a DSP plugin instance for a specific audio object.
        /// </summary>
        /// <returns>DSP plugin info.</returns>
        public DspPluginInfo GetDspPluginInfo()
        {
            return new DspPluginInfo("Reverb", DspType.Effect);
        }

        /// <summary>
        /// Creates a new instance of specified DSP plugin.
        /// </summary>
        /// <param name="context">Application context.</param>
        /// <param name="info">DSP plugin info.</param>
        /// <returns>Created DSP plugin instance.</returns>
        public BaseDspPluginInstance CreateDsp(RaltaToContext context, DspPluginInfo info)
        {
            // Each call returns a separate Reverb with its own engines, starting from the initial
            // settings.
            return new Reverb(context, info);
        }
    }

    /// <summary>
    /// This class implements a digital dsp that add reverberation effect to a specific audio contents.
    /// </summary>
    public class Reverb : CoreDspEffectPlugin
    {
        #region ReverbData

        /// <summary>
        /// Contains data that sended to native dll with a parameter.
        /// </summary>
        public struct ReverbData
        {
            /// <summary>
            /// Passed by reference to both engines' Process. C# lays struct fields out sequentially
            /// by default, so the field order here is the order the native side receives.
            /// </summary>
            public int channels;
            public int Length;
        }

        #endregion

        #region c++ dll imports

        [DllImport("PrireNexSoundEngineNativeLib.dll")]
        public static extern IntPtr Effect_Reverb_Create();

        [DllImport("PrireNexSoundEngineNativeLib.dll")]
        public static extern void Effect_Reverb_Delete(IntPtr ptr);

        [DllImport("PrireNexSoundEngineNativeLib.dll")]
        public static extern void Effect_Reverb_Setup(IntPtr ptr,
            double roomsize, double damp, double wet, double dry, double width, int mode);

        [DllImport("PrireNexSoundEngineNativeLib.dll")]
        public static extern void Effect_Reverb_Clear(IntPtr ptr);

        [DllImport("PrireNexSoundEngineNativeLib.dll")]
        public static extern void Effect_Reverb_Process(IntPtr reverbPtr, ref ReverbData data,
            double[] wav_in_left, double[] wav_in_right,
            double[] wav_out_left, double[] wav_out_right);

        #endregion

        /// <summary>
        /// IntPtr.Zero unless a native or benchmarking flag was set at construction, and every
        /// native call tests it first.
        /// </summary>
        private IntPtr mReverbPtr;
        /// <summary>
        /// Created on every construction, so managed processing is available whenever no native
        /// handle exists.
        /// </summary>
        private Effect_Reverb mReverbCs;

        /// <summary>
        /// Wet level multiplier
        /// </summary>
        private const double scalewet = 3d;

        /// <summary>
        /// initial room size parameter
        /// </summary>
        private const double initialroom = 0.83;
        /// <summary>
        /// initial damping parameter
        /// </summary>
        private const double initialdamp = 0.69;
        /// <summary>
        /// initial wet parameter
        /// </summary>
        private const double initialwet = 1.0 / scalewet;
        /// <summary>
        /// initial dry parameter
        /// </summary>
        private const double initialdry = 0.86;
        /// <summary>
        /// initial width parameter
        /// </summary>
        private const double initialwidth = 1.0;
        /// <summary>
        /// initial mode parameter
        /// </summary>
        private const double initialmode = 0.0;

        /// <summary>
        /// Current settings. They change only through the properties below, which keep both engines
        /// in step via Update.
        /// </summary>
        private double mRoomsSize;
        private double mDamp;
        private double mWet;
        private double mDry;
        private double mWidth;
        private int mMode;

        public Reverb(RaltaToContext soundEngineContext, DspPluginInfo info)
            : base(soundEngineContext, info)
        {
            if (NativeSoundEngineDllImport.UseNativeProcessing || NativeSoundEngineDllImport.UseBenchmarking)
                mReverbPtr = Effect_Reverb_Create();
            // Must exist before Update runs below, because Update calls mReverbCs.Setup without a
            // null check.
            mReverbCs = new Effect_Reverb();

            // Initial wet is 1.0 / 3, about 0.333, since initialwet divides by the scalewet
            // multiplier of 3; the mode default 0.0 casts to 0.
            mWet = initialwet;
            mRoomsSize = initialroom;
            mDry = initialdry;
            mDamp = initialdamp;
            mWidth = initialwidth;
            mMode = (int)initialmode;

            // Sends the initial values to both engines before any parameter change or audio call
            // can reach them.
            Update();
            CreateParameters();

            SupportAudioProcessing = true;
        }

        ~Reverb()
        {
            if (mReverbPtr != IntPtr.Zero) Effect_Reverb_Delete(mReverbPtr);
            mReverbCs = null;
        }

        private void CreateParameters()
        {
            ParameterPropertiesDirect wet = new ParameterPropertiesDirect(this);
            wet.Label = "Wet";
            wet.DirectGet += () =>
            {
                return Wet;
            };
            wet.DirectSet += (double value) =>
            {
                Wet = value;
            };
            wet.MinValue = 0.0;
            wet.MaxValue = 1.0;
            AddParameter(wet);

            ParameterPropertiesDirect dry = new ParameterPropertiesDirect(this);
            dry.Label = "Dry";
            dry.DirectGet += () =>
            {
                return Dry;
            };
            dry.DirectSet += (double value) =>
            {
                Dry = value;
            };
            dry.MinValue = 0;
            dry.MaxValue = 1;
            AddParameter(dry);

            ParameterPropertiesDirect size = new ParameterPropertiesDirect(this);
            size.Label = "Room size";
            size.DirectGet += () =>
            {
                return RoomsSize;
            };
            size.DirectSet += (double value) =>
            {
                RoomsSize = value;
            };
            size.MinValue = 0;
            size.MaxValue = 1;
            AddParameter(size);

            ParameterPropertiesDirect damp = new ParameterPropertiesDirect(this);
            damp.Label = "Damp";
            damp.DirectGet += () =>
            {
                return Damp;
            };
            damp.DirectSet += (double value) =>
            {
                Damp = value;
            };
            damp.MinValue = 0;
            damp.MaxValue = 1;
            AddParameter(damp);

            ParameterPropertiesDirect width = new ParameterPropertiesDirect(this);
            width.Label = "Width";
            width.DirectGet += () =>
            {
                return Width;
            };
            width.DirectSet += (double value) =>
            {
                Width = value;
            };
            width.MinValue = 0;
            width.MaxValue = 1;
            AddParameter(width);

            ParameterPropertiesDirect mode = new ParameterPropertiesDirect(this);
            mode.Label = "Mode";
            mode.DirectGet += () =>
            {
                return Mode;
            };
            mode.DirectSet += (double value) =>
            {
                // The cast truncates toward zero, so any value from 0 up to but not including 1
                // becomes 0; a value outside 0 and 1 that reaches the Mode setter throws.
                Mode = (int)value;
            };
            mode.MinValue = 0;
            mode.MaxValue = 1;
            mode.IsInteger = true;
            AddParameter(mode);
        }

        /// <summary>
        /// Room size.
        /// </summary>
        public double RoomsSize
        {
            get { return mRoomsSize; }
            // Each setter sends all six settings again, so setting several properties in a row
            // makes one Setup call per property.
            set { mRoomsSize = value; Update(); }
        }

        /// <summary>
        /// Controls how much the echo of the room is "damped".
        /// Higher values makes the room sound artificial and less acoustic.
        /// </summary>
        public double Damp
        {
            get { return mDamp; }
            set { mDamp = value; Update(); }
        }

        /// <summary>
        /// How much reverberation is fed into the audio content.
        /// </summary>
        public double Wet
        {
            get { return mWet; }
            set { mWet = value; Update(); }
        }

        /// <summary>
        /// How much dry audio content comes out of the Dsp.
        /// </summary>
        public double Dry
        {
            get { return mDry; }
            set { mDry = value; Update(); }
        }

        public double Width
        {
            get { return mWidth; }
            set { mWidth = value; Update(); }
        }

        /// <summary>
        /// Controls the quality of the Dsp.
        /// </summary>
        public int Mode
        {
            get { return mMode; }
            set
            {
                // Rejects anything other than 0 or 1 before storing, so on failure mMode and both
                // engines keep their previous settings.
                if (value < 0 || value > 1) { throw new IndexOutOfRangeException("Mode can only be 0 or 1."); }
                mMode = value; Update();
            }
        }

        private void Update()
        {
            // The native engine is updated only when the handle exists. The managed engine is
            // always updated, so a fallback to it uses the current settings.
            if (mReverbPtr != IntPtr.Zero) Effect_Reverb_Setup(mReverbPtr, mRoomsSize, mDamp, mWet, mDry, mWidth, mMode);
            mReverbCs.Setup(mRoomsSize, mDamp, mWet, mDry, mWidth, mMode);
        }

        public override void Process(BaseAudioBuffer input_, BaseAudioBuffer output)
        {
            // Only channels 0 and 1 are used, so both buffers need at least two channels.
            double[] lhs_in = input_.Channels[0].Samples;
            double[] rhs_in = input_.Channels[1].Samples;
            double[] lhs_out = output.Channels[0].Samples;
            double[] rhs_out = output.Channels[1].Samples;

            ReverbData reverb_data;
            reverb_data.channels = SoundEngineContext.OutputChannels;
            // Length comes from the left input array, so a 512-sample buffer tells the engine to
            // process 512 samples; the channel count comes from the engine context.
            reverb_data.Length = lhs_in.Length;

            // Benchmarking runs the native engine and then the managed one on the same arrays,
            // each under its own meter, so the managed output is written last.
            if (NativeSoundEngineDllImport.UseBenchmarking && mReverbPtr != IntPtr.Zero)
            {
                ProfilerMeter.Start1("Reverb");
                Effect_Reverb_Process(mReverbPtr, ref reverb_data, lhs_in, rhs_in, lhs_out, rhs_out);
                ProfilerMeter.Stop1("Reverb");
                ProfilerMeter.Start2("Reverb");
                mReverbCs.Process(ref reverb_data, lhs_in, rhs_in, lhs_out, rhs_out);
                ProfilerMeter.Stop2("Reverb");
            }
            else if (NativeSoundEngineDllImport.UseNativeProcessing && mReverbPtr != IntPtr.Zero)
            {
                Effect_Reverb_Process(mReverbPtr, ref reverb_data, lhs_in, rhs_in, lhs_out, rhs_out);
            }
            else
            {
                mReverbCs.Process(ref reverb_data, lhs_in, rhs_in, lhs_out, rhs_out);
            }
        }

        #region Implementation of IDspPluginInstance

        public override Version Version
        {
            get { return DspPluginInfo.DefaultVersion; }
        }

        public override string PluginInfo
        {
            get { return DspPluginInfo.DefaultPluginInfo; }
        }

        /// <summary>
        /// Releases nothing; the native instance is freed only in the finalizer.
        /// </summary>
        public override void Dispose()
        {
        }

        protected override void OnProcessEvents(List<MidiMessage> midiMessages)
        {

        }

        protected override void OnChangeBufferSize(int bufferSize)
        {
            // Clears the stored reverb state in both engines, so nothing processed before the
            // change carries into later output.
            if (mReverbPtr != IntPtr.Zero) Effect_Reverb_Clear(mReverbPtr);
            mReverbCs.ClearReverb();
        }

        protected override void OnChangeSampleRate(double sampleRate)
        {
            // Only clears the state and does not resend the settings from Update.
            // OnChangeOutputChannels is empty because Process reads the channel count on every
            // call.
            if (mReverbPtr != IntPtr.Zero) Effect_Reverb_Clear(mReverbPtr);
            mReverbCs.ClearReverb();
        }

        protected override void OnChangeInputChannels(int channels)
        {
        }

        protected override void OnChangeOutputChannels(int channels)
        {
        }

        #endregion
    }
}
