/*
 * Exposes a cutoff/resonance effect as a plugin with two parameters. It is backed by a managed
 * Effect_Resonance and also by a native instance reached through a handle, which exists only when
 * native processing or benchmarking is on at construction. Every parameter write and every
 * sample-rate or channel change is applied to both, so either one can process audio with the same
 * settings. Process picks the path on each call: benchmarking runs both under separate profiler
 * meters, native mode runs only the native instance, and otherwise the managed object does the
 * work.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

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
    public class ResonanceDescription : IDspPlugin
    {
        /// <summary>
        /// Returns a DSP plugin info, which is used to initialize a DSP plugin instance for a specific audio object.
        /// </summary>
        /// <returns>DSP plugin info.</returns>
        public DspPluginInfo GetDspPluginInfo()
        {
            return new DspPluginInfo("Resonance", DspType.Effect);
        }

        /// <summary>
        /// Creates a new instance of specified DSP plugin.
        /// </summary>
        /// <param name="context">Application context.</param>
        /// <param name="info">DSP plugin info.</param>
        /// <returns>Created DSP plugin instance.</returns>
        public BaseDspPluginInstance CreateDsp(RaltaToContext context, DspPluginInfo info)
        {
            // Each call returns a separate Resonance, which creates its own native handle only if
            // a native or benchmarking flag is set at that moment.
            return new Resonance(context, info);
        }
    }

    public class Resonance : CoreDspEffectPlugin
    {
        /// <summary>
        /// Every extern call takes the handle returned by Effect_Resonance_Create, and the
        /// finalizer passes that handle to Effect_Resonance_Delete.
        /// </summary>
        [DllImport("PrireNexSoundEngineNativeLib.dll")]
        public static extern IntPtr Effect_Resonance_Create();
        [DllImport("PrireNexSoundEngineNativeLib.dll")]
        public static extern void Effect_Resonance_Delete(IntPtr ptr);
        [DllImport("PrireNexSoundEngineNativeLib.dll")]
        public static extern void Effect_Resonance_SetCutoffRes(IntPtr ptr, double cutoff, double resonance);
        [DllImport("PrireNexSoundEngineNativeLib.dll")]
        public static extern void Effect_Resonance_Setup(IntPtr ptr, int channels, int sampleRate);
        [DllImport("PrireNexSoundEngineNativeLib.dll")]
        public static extern void Effect_Resonance_Process(IntPtr reverbPtr,
            int channels, int length,
            double[] wav_in_left, double[] wav_in_right,
            double[] wav_out_left, double[] wav_out_right);

        private Effect_Resonance mResonance = new Effect_Resonance();
        /// <summary>
        /// Stays IntPtr.Zero when neither flag was set at construction; every native call checks it
        /// first, so in that case the plugin runs only the managed path.
        /// </summary>
        private IntPtr mResonancePtr;
        public double Cutoff
        {
            get
            {
                return mResonance.Cutoff;
            }
            set
            {
                mResonance.Cutoff = value;
                // The native setter takes cutoff and resonance together, so the current resonance
                // is sent again along with the new cutoff.
                if (mResonancePtr != IntPtr.Zero) Effect_Resonance_SetCutoffRes(mResonancePtr, mResonance.Cutoff, mResonance.Res);
            }
        }

        public double Res
        {
            get
            {
                return mResonance.Res;
            }
            set
            {
                mResonance.Res = value;
                if (mResonancePtr != IntPtr.Zero) Effect_Resonance_SetCutoffRes(mResonancePtr, mResonance.Cutoff, mResonance.Res);
            }
        }

        public Resonance(RaltaToContext application, DspPluginInfo info)
            : base(application, info)
        {
            // The flags are read only here, so if they are turned on later no handle exists and
            // Process falls back to the managed object.
            if (NativeSoundEngineDllImport.UseNativeProcessing || NativeSoundEngineDllImport.UseBenchmarking)
                mResonancePtr = Effect_Resonance_Create();
            CreateParameters();

            SupportAudioProcessing = true;
        }

        ~Resonance()
        {
            if (mResonancePtr != IntPtr.Zero) Effect_Resonance_Delete(mResonancePtr);
        }

        private void CreateParameters()
        {
            ParameterPropertiesDirect cutoff = new ParameterPropertiesDirect(this);
            cutoff.Label = "Cutoff";
            cutoff.DirectGet += () =>
            {
                return Cutoff;
            };
            cutoff.DirectSet += (double value) =>
            {
                Cutoff = value;
            };
            // Cutoff is limited to 0 to 0.9 and resonance to 0 to 0.93; the same values reach both
            // the managed and the native instance.
            cutoff.MinValue = 0.0;
            cutoff.MaxValue = 0.9;
            AddParameter(cutoff);

            ParameterPropertiesDirect resonance = new ParameterPropertiesDirect(this);
            resonance.Label = "Resonant";
            resonance.DirectGet += () =>
            {
                return Res;
            };
            resonance.DirectSet += (double value) =>
            {
                Res = value;
            };
            resonance.MinValue = 0.0;
            resonance.MaxValue = 0.93;
            AddParameter(resonance);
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

        public override void Process(BaseAudioBuffer input, BaseAudioBuffer output)
        {
            // Channels 0 and 1 of both buffers are used directly, so input and output each need at
            // least two channels.
            double[] lhs_in = input.Channels[0].Samples;
            double[] rhs_in = input.Channels[1].Samples;
            double[] lhs_out = output.Channels[0].Samples;
            double[] rhs_out = output.Channels[1].Samples;

            int channels = CoreContext.SoundEngine.SoundEngineContext.OutputChannels;
            // The channel count and the length come from the engine context, not from the arrays
            // passed in.
            int length = CoreContext.SoundEngine.SoundEngineContext.BufferSize;

            // Benchmarking runs both engines on the same input and output arrays, native first and
            // managed second, so the managed result is written last; meter 1 times the native call
            // and meter 2 the managed one.
            if (NativeSoundEngineDllImport.UseBenchmarking && mResonancePtr != IntPtr.Zero)
            {
                ProfilerMeter.Start1("Resonance");
                Effect_Resonance_Process(mResonancePtr,
                    channels, length,
                    lhs_in, rhs_in,
                    lhs_out, rhs_out);
                ProfilerMeter.Stop1("Resonance");
                ProfilerMeter.Start2("Resonance");
                mResonance.Process(channels, lhs_in, rhs_in, lhs_out, rhs_out);
                ProfilerMeter.Stop2("Resonance");
            }
            else if (NativeSoundEngineDllImport.UseNativeProcessing && mResonancePtr != IntPtr.Zero)
            {
                Effect_Resonance_Process(mResonancePtr,
                    channels, length,
                    lhs_in, rhs_in,
                    lhs_out, rhs_out);
            }
            else
            {
                mResonance.Process(channels, lhs_in, rhs_in, lhs_out, rhs_out);
            }
        }

        protected override void OnChangeBufferSize(int bufferSize)
        {
        }

        protected override void OnChangeSampleRate(double sampleRate)
        {
            // The native setup takes an integer rate, so the cast truncates: 44100.0 becomes 44100
            // and 22050.5 becomes 22050. The managed setup receives the exact double.
            if (mResonancePtr != IntPtr.Zero) Effect_Resonance_Setup(mResonancePtr, SoundEngineContext.OutputChannels, (int)sampleRate);
            mResonance.Setup(SoundEngineContext.OutputChannels, sampleRate);
        }

        protected override void OnChangeInputChannels(int channels)
        {
        }

        protected override void OnChangeOutputChannels(int channels)
        {
            // Pairs the new channel count with the engine's current sample rate, mirroring
            // OnChangeSampleRate, which pairs the new rate with the current output channel count.
            if (mResonancePtr != IntPtr.Zero) Effect_Resonance_Setup(mResonancePtr, channels, (int)SoundEngineContext.SampleRate);
            mResonance.Setup(channels, SoundEngineContext.SampleRate);
        }

        protected override void OnProcessEvents(List<MidiMessage> midiMessages)
        {
        }

        #endregion
    }
}
