/*
 * Three-band equalizer with a native engine and a managed Effect_Equalizer2, following the same
 * dual-engine pattern as Delay. It stores three band gains (default 1.0) and two frequency
 * settings. Each setter calls Update, which reads the current sample rate and output channel count
 * from the engine context and sends them, with both frequencies and all gains, to both engines.
 * Process builds a data block from the output channel count and the engine buffer size, then picks
 * the benchmark, native or managed path. The finalizer frees the native instance.
 */
using DefaultDspPluginsLib;
using DefaultDspPluginsLib.Depricated;
using SoundEngine3.AudioContent;
using SoundEngine3.DspPlugins;
using SoundEngine3.DspPlugins.Meta;
using SoundEngine3.MIDI.Meta;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using RaltaTo.Core;
using RaltaTo.Core.DspPlugins;
using RaltaTo.DspPlugins;
using RaltaTo.Core.Utils;

namespace PrireNex.DefaultDspPlugins.Effects
{
    /// <summary>
    /// Registers the effect under the name "Equalizer2" and builds a new instance for each request.
    /// </summary>
    public class Equalizer2Description : IDspPlugin
    {
        public DspPluginInfo GetDspPluginInfo()
        {
            return new DspPluginInfo("Equalizer2", DspType.Effect);
        }

        public BaseDspPluginInstance CreateDsp(RaltaToContext context, DspPluginInfo info)
        {
            return new Equalizer2(context, info);
        }
    }

    public class Equalizer2 : CoreDspEffectPlugin
    {
        /// <summary>
        /// Block passed by ref to native and managed Process; it carries only the channel count and
        /// the sample count.
        /// </summary>
        public struct Equalizer2Data
        {
            public int Channels;
            public int Length;
        };
        IntPtr mEqualizer2Ptr;
        Effect_Equalizer2 mEqualizer2Cs;
        double mBand1 = 1.0;
        double mBand2 = 1.0;
        double mBand3 = 1.0;
        /// <summary>
        /// No initializer, so this is 0 until the constructor sets 850; its parameter range is 0 to
        /// 2000.
        /// </summary>
        double mLowFrequency;
        /// <summary>
        /// Also 0 until the constructor sets 0.7; its parameter range is 0.2 to 2.
        /// </summary>
        double mHighFrequency;

        public double Band1
        {
            get
            {
                return mBand1;
            }

            set
            {
                mBand1 = value;
                Update();
            }
        }

        public double Band2
        {
            get
            {
                return mBand2;
            }

            set
            {
                mBand2 = value;
                Update();
            }
        }

        public double Band3
        {
            get
            {
                return mBand3;
            }

            set
            {
                mBand3 = value;
                Update();
            }
        }

        public double LowFrequency
        {
            get
            {
                return mLowFrequency;
            }

            set
            {
                mLowFrequency = value;
                Update();
            }
        }

        public double HighFrequency
        {
          
            get
            {
                return mHighFrequency;
            }

            set
            {
                mHighFrequency = value;
                Update();
            }
        }

        public Equalizer2(RaltaToContext application, DspPluginInfo info)
            : base(application, info)
        {
            // The native instance exists only if a flag is set at construction; otherwise the
            // pointer stays zero and every native call is skipped.
            if (NativeSoundEngineDllImport.UseNativeProcessing || NativeSoundEngineDllImport.UseBenchmarking)
                mEqualizer2Ptr = Effect_Equalizer2_Create();
            mEqualizer2Cs = new Effect_Equalizer2();
            // CreateParameters ends with Update while both frequencies are still 0. Each property
            // assignment below runs Update again, and the last one, HighFrequency, sends the full
            // set of defaults.
            CreateParameters();
            Band1 = 1.0;
            Band2 = 1.0;
            Band3 = 1.0;
            LowFrequency = 850;
            HighFrequency = 0.7;
            SupportAudioProcessing = true;
        }

        /// <summary>
        /// Frees only the native instance.
        /// </summary>
        ~Equalizer2()
        {
            if (mEqualizer2Ptr != IntPtr.Zero) Effect_Equalizer2_Delete(mEqualizer2Ptr);
        }

        void CreateParameters()
        {
            // The labels Low, Mid and High map to Band1, Band2 and Band3, each ranging from 0 to 2
            // with a default of 1.0.
            ParameterPropertiesDirect low = new ParameterPropertiesDirect(this);
            low.Label = "Low";
            low.DirectGet +=
              () =>
              {
                  return Band1;
              };
            low.DirectSet += (double value) =>
                {
                    Band1 = value;
                };
            low.MinValue = 0;
            low.MaxValue = 2.0;
            AddParameter(low);

            ParameterPropertiesDirect mid = new ParameterPropertiesDirect(this);
            mid.Label = "Mid";
            mid.DirectGet +=
              () =>
              {
                  return Band2;
              };
            mid.DirectSet += (double value) =>
            {
                Band2 = value;
            };
            mid.MinValue = 0;
            mid.MaxValue = 2.0;
            AddParameter(mid);

            ParameterPropertiesDirect high = new ParameterPropertiesDirect(this);
            high.Label = "High";
            high.DirectGet +=
              () =>
              {
                  return Band3;
              };
            high.DirectSet += (double value) =>
            {
                Band3 = value;
            };
            high.MinValue = 0;
            high.MaxValue = 2.0;
            AddParameter(high);

            // The frequency parameters go through the properties, so each host edit reconfigures
            // both engines right away.
            ParameterPropertiesDirect lowFrequency = new ParameterPropertiesDirect(this);
            lowFrequency.Label = "Low freq";
            lowFrequency.DirectGet +=
              () =>
              {
                  return LowFrequency;
              };
            lowFrequency.DirectSet += (double value) =>
            {
                LowFrequency = value;
            };
            lowFrequency.MinValue = 0.0;
            lowFrequency.MaxValue =2000;
            AddParameter(lowFrequency);

            ParameterPropertiesDirect highrFrequency = new ParameterPropertiesDirect(this);
            highrFrequency.Label = "High freq";
            highrFrequency.DirectGet +=
              () =>
              {
                  return HighFrequency;
              };
            highrFrequency.DirectSet += (double value) =>
            {
                HighFrequency = value;
            };
            highrFrequency.MinValue = 0.2;
            highrFrequency.MaxValue = 2;
            AddParameter(highrFrequency);

            Update();
        }

        [DllImport("PrireNexSoundEngineNativeLib.dll", EntryPoint = "Effect_Equalizer2_Create")]
        public static extern IntPtr Effect_Equalizer2_Create();

        [DllImport("PrireNexSoundEngineNativeLib.dll", EntryPoint = "Effect_Equalizer2_Delete")]
        public static extern void Effect_Equalizer2_Delete(IntPtr ptr);

        [DllImport("PrireNexSoundEngineNativeLib.dll", EntryPoint = "Effect_Equalizer2_Setup")]
        public static extern void Effect_Equalizer2_Setup(
            IntPtr ptr,
            int sampleRate,
            int outputChannels,
            double lowFreq,
            double highFreq,
            double band1,
            double band2,
            double band3);

        [DllImport("PrireNexSoundEngineNativeLib.dll", EntryPoint = "Effect_Equalizer2_Process")]
        public static extern void Effect_Equalizer2_Process(IntPtr reverbPtr, ref Equalizer2Data data, double[] wav_in_left, double[] wav_in_right, double[] wav_out_left, double[] wav_out_right);

        public override Version Version
        {
            get { return DspPluginInfo.DefaultVersion; }
        }

        public override string PluginInfo
        {
            get { return global::SoundEngine3.DspPlugins.DspPluginInfo.DefaultPluginInfo; }
        }

        /// <summary>
        /// The sample rate is truncated to int and, like the channel count, is read only when
        /// Update runs. Both engines get the same argument order.
        /// </summary>
        void Update()
        {
            if (mEqualizer2Ptr != IntPtr.Zero) Effect_Equalizer2_Setup(mEqualizer2Ptr, (int)CoreContext.SoundEngine.SoundEngineContext.SampleRate,CoreContext.SoundEngine.SoundEngineContext.OutputChannels,mLowFrequency,mHighFrequency, mBand1, mBand2, mBand3);
            mEqualizer2Cs.Update((int)CoreContext.SoundEngine.SoundEngineContext.SampleRate, CoreContext.SoundEngine.SoundEngineContext.OutputChannels, mLowFrequency, mHighFrequency, mBand1, mBand2, mBand3);
        }

      
        public override void Process(SoundEngine3.AudioProcessing.BaseAudioBuffer input, SoundEngine3.AudioProcessing.BaseAudioBuffer output)
        {
            // Channels 0 and 1 are indexed directly, so both buffers need two channels.
            double[] refInCl = input.Channels[0].Samples;
            double[] refInCr = input.Channels[1].Samples;
            double[] refOutCl = output.Channels[0].Samples;
            double[] refOutCr = output.Channels[1].Samples;
            
            Equalizer2Data data;
            data.Channels = CoreContext.SoundEngine.SoundEngineContext.OutputChannels;
            // Length is the engine's configured BufferSize, not the array length that Delay uses.
            data.Length = CoreContext.SoundEngine.SoundEngineContext.BufferSize;

            // Benchmark mode runs native then managed on the same arrays, timing each in its own
            // slot; the handle check sends a zero pointer to the managed path.
            if (NativeSoundEngineDllImport.UseBenchmarking && mEqualizer2Ptr != IntPtr.Zero)
            {
                ProfilerMeter.Start1("Equalizer2");
                Effect_Equalizer2_Process(mEqualizer2Ptr, ref data, refInCl, refInCr, refOutCl, refOutCr);
                ProfilerMeter.Stop1("Equalizer2");

                ProfilerMeter.Start2("Equalizer2");
                mEqualizer2Cs.Process(ref data, refInCl, refInCr, refOutCl, refOutCr);
                ProfilerMeter.Stop2("Equalizer2");
                return;
            }

            if (NativeSoundEngineDllImport.UseNativeProcessing && mEqualizer2Ptr != IntPtr.Zero)
            {
                Effect_Equalizer2_Process(mEqualizer2Ptr, ref data, refInCl, refInCr, refOutCl, refOutCr);
                return;
            }

            mEqualizer2Cs.Process(ref data, refInCl, refInCr, refOutCl, refOutCr);

           
        }
        protected override void OnProcessEvents(List<MidiMessage> midiMessages)
        {
        }
    }
}
