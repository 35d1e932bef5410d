/*
 * Wraps a delay effect that can run on two engines: a native instance, created through the DLL
 * only when native processing or benchmarking is on at construction, and a managed Effect_Delay
 * that is always created. Five settings (delay time, delay volume and three bands) live in fields.
 * Every property setter calls Update, which sends all five values plus samples per beat to both
 * engines, so the two stay configured alike. Process fills a DelayData block from the buffer
 * length and the sequencer's tempo and samples per beat, then runs both engines under the
 * profiler, the native one alone, or the managed one. Buffer-size changes clear both engines and
 * sample-rate changes forward the new rate; the finalizer frees the native instance.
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
    /// Registers the effect under the name "Delay" and builds a new Delay for each CreateDsp
    /// request.
    /// </summary>
    public class DeplayDescription : IDspPlugin
    {
        public DspPluginInfo GetDspPluginInfo()
        {
            return new DspPluginInfo("Delay", DspType.Effect);
        }

        public BaseDspPluginInstance CreateDsp(RaltaToContext context, DspPluginInfo info)
        {
            return new Delay(context, info);
        }
    }

    public class Delay : CoreDspEffectPlugin
    {
        /// <summary>
        /// Block passed by ref to both native and managed Process; C# structs default to sequential
        /// layout, so the field order and types here set the layout the native function reads.
        /// </summary>
        public struct DelayData
        {
            public int channels;
            public int Length;
            public double Tempo;
            public double SamplesPerBeat;
        };
        /// <summary>
        /// Native handle; stays IntPtr.Zero when neither flag was set at construction, and every
        /// native call is guarded by a check against zero.
        /// </summary>
        IntPtr mDelayPtr;
        /// <summary>
        /// Managed engine, always present, so Process and Update can use it without a null check.
        /// </summary>
        Effect_Delay mDelayCs;

        /// <summary>
        /// Whole-number delay time; the parameter range is 1 to 9 and the default is 3.
        /// </summary>
        int mDelayTime = 3;
        double mDelayVolyme = 0.6;
        
        double mBand1 = 0.5;
        double mBand2 = 0.5;
        double mBand3 = 0.5;

        public Delay(RaltaToContext application, DspPluginInfo info)
            : base(application, info)
        {
            // The flags are read only here, so turning native processing on later leaves mDelayPtr
            // zero and Process keeps using the managed engine.
            if (NativeSoundEngineDllImport.UseNativeProcessing || NativeSoundEngineDllImport.UseBenchmarking)
                mDelayPtr = Effect_Delay_Create();
            mDelayCs = new Effect_Delay();
            // CreateParameters ends with Update, which calls mDelayCs, so the managed engine must
            // exist before this call.
            CreateParameters();
            SupportAudioProcessing = true;
        }

        ~Delay()
        {
            if (mDelayPtr != IntPtr.Zero) Effect_Delay_Delete(mDelayPtr);
            mDelayCs = null;
        }

        /// <summary>
        /// Get0 to Get4 and Set0 to Set4 route host reads and writes through the properties, so a
        /// host change always reaches Update.
        /// </summary>
        void CreateParameters()
        {
            ParameterPropertiesDirect DelayTime = new ParameterPropertiesDirect(this);
            DelayTime.Label = "Delay time";
            DelayTime.DirectGet += Get0;
            DelayTime.DirectSet += Set0;
            DelayTime.MinValue = DelayTimeMin;
            DelayTime.MaxValue = DelayTimeMax;
            // Set0 casts the incoming double to int, which truncates: 3.7 becomes 3.
            DelayTime.IsInteger = true;
            AddParameter((ParameterProperties)DelayTime);

            ParameterPropertiesDirect DelayVolyme = new ParameterPropertiesDirect(this);
            DelayVolyme.Label = "Delay volyme";
            DelayVolyme.DirectGet += Get1;
            DelayVolyme.DirectSet += Set1;
            DelayVolyme.MinValue = DelayVolymeMin;
            DelayVolyme.MaxValue =  DelayVolymeMax;
            AddParameter((ParameterProperties)DelayVolyme);

            ParameterPropertiesDirect Band1 = new ParameterPropertiesDirect(this);
            Band1.Label = "Band 1";
            Band1.DirectGet += Get2;
            Band1.DirectSet += Set2;
            Band1.MinValue = Band1Min;
            Band1.MaxValue = Band1Max;
            AddParameter((ParameterProperties)Band1);

            ParameterPropertiesDirect Band2 = new ParameterPropertiesDirect(this);
            Band2.Label = "Band 2";
            Band2.DirectGet += Get3;
            Band2.DirectSet += Set3;
            Band2.MinValue = Band2Min;
            Band2.MaxValue = Band2Max;
            AddParameter((ParameterProperties)Band2);

            ParameterPropertiesDirect Band3 = new ParameterPropertiesDirect(this);
            Band3.Label = "Band 3";
            Band3.DirectGet += Get4;
            Band3.DirectSet += Set4;
            Band3.MinValue = Band3Min;
            Band3.MaxValue = Band3Max;
            AddParameter((ParameterProperties)Band3);

            // Sends the field defaults (3, 0.6 and 0.5 for each band) to both engines.
            Update();
        }

        [DllImport("PrireNexSoundEngineNativeLib.dll", EntryPoint = "Effect_Delay_Create")]
        public static extern IntPtr Effect_Delay_Create();

        [DllImport("PrireNexSoundEngineNativeLib.dll", EntryPoint = "Effect_Delay_Delete")]
        public static extern void Effect_Delay_Delete(IntPtr ptr);

        [DllImport("PrireNexSoundEngineNativeLib.dll", EntryPoint = "Effect_Delay_Setup")]
        public static extern void Effect_Delay_Setup(
            IntPtr ptr,
            int samplesPerBeat,
            int sampleRate,
            double delayVolyme,
            double band1,
            double band2,
            double band3);

        [DllImport("PrireNexSoundEngineNativeLib.dll", EntryPoint = "Effect_Delay_Clear")]
        public static extern void Effect_Delay_Clear(IntPtr ptr);

        [DllImport("PrireNexSoundEngineNativeLib.dll", EntryPoint = "Effect_Delay_SetSampleRate")]
        public static extern void Effect_Delay_SetSampleRate(IntPtr ptr, int samplesPerBeat, int sampleRate);

        [DllImport("PrireNexSoundEngineNativeLib.dll", EntryPoint = "Effect_Delay_Process")]
        public static extern void Effect_Delay_Process(IntPtr reverbPtr, ref DelayData data, double[] wav_in_left, double[] wav_in_right, double[] wav_out_left, double[] wav_out_right);

        public override Version Version
        {
            get { return DspPluginInfo.DefaultVersion; }
        }

        public override string PluginInfo
        {
            get { return global::SoundEngine3.DspPlugins.DspPluginInfo.DefaultPluginInfo; }
        }

        /// <summary>
        /// The setters store and then call Update without clamping; only the parameter MinValue and
        /// MaxValue bound the values.
        /// </summary>
        public int DelayTime
        {
            get
            {
                return mDelayTime;
            }

            set
            {
                mDelayTime = value;
                Update();
            }
        }

        public double DelayVolyme
        {
            get
            {
                return mDelayVolyme;
            }

            set
            {
                mDelayVolyme = value;
                Update();
            }
        }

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

        /// <summary>
        /// Reads SamplesPerBeat each time it runs; the native call gets it truncated to int, while
        /// the managed call gets it unconverted.
        /// </summary>
        void Update()
        {
            if (mDelayPtr != IntPtr.Zero) Effect_Delay_Setup(mDelayPtr,(int)SoundEngineContext.SamplesPerBeat, mDelayTime, mDelayVolyme, mBand1, mBand2, mBand3);
            mDelayCs.Update(SoundEngineContext.SamplesPerBeat, mDelayTime, mDelayVolyme, mBand1, mBand2, mBand3);
        }

        const double Band1Max = 0.8;
        const double Band2Max = 0.8;
        const double Band3Max = 0.8;

        const double Band1Min = 0;
        const double Band2Min = 0;
        const double Band3Min = 0;


        const int DelayTimeMax = 9;
        const int DelayTimeMin = 1;
        const double DelayVolymeMax = 0.9;
        const double DelayVolymeMin = 0;


        public override void Process(SoundEngine3.AudioProcessing.BaseAudioBuffer input, SoundEngine3.AudioProcessing.BaseAudioBuffer output)
        {
            // Channels 0 and 1 are indexed directly, so input and output need at least two
            // channels.
            double[] refInCl = input.Channels[0].Samples;
            double[] refInCr = input.Channels[1].Samples;
            double[] refOutCl = output.Channels[0].Samples;
            double[] refOutCr = output.Channels[1].Samples;
            
            DelayData data;
            data.channels = SoundEngineContext.OutputChannels;
            // Length comes from the left input array, so one call covers the whole buffer.
            data.Length = refInCl.Length;
            data.SamplesPerBeat = CoreContext.SoundEngine.Sequencer.SamplesPerBeat;
            data.Tempo = CoreContext.SoundEngine.Sequencer.Time.Tempo;
    
            // Benchmark mode runs native then managed on the same arrays and the same data block,
            // timing each in its own meter slot, then returns.
            if (NativeSoundEngineDllImport.UseBenchmarking && mDelayPtr != IntPtr.Zero)
            {
                ProfilerMeter.Start1("Delay");
                Effect_Delay_Process(mDelayPtr, ref data, refInCl, refInCr, refOutCl, refOutCr);
                ProfilerMeter.Stop1("Delay");
                
                ProfilerMeter.Start2("Delay");
                mDelayCs.Process(ref data, refInCl, refInCr, refOutCl, refOutCr);
                ProfilerMeter.Stop2("Delay");
                return;
            }

            if (NativeSoundEngineDllImport.UseNativeProcessing && mDelayPtr != IntPtr.Zero)
            {
                Effect_Delay_Process(mDelayPtr, ref data, refInCl, refInCr, refOutCl, refOutCr);
                return;
            }

            // Reached when neither flag is set or the native handle is zero.
            mDelayCs.Process(ref data, refInCl, refInCr, refOutCl, refOutCr);
        }

        /// <summary>
        /// A buffer-size change resets both engines' state; the new size itself is not passed on.
        /// </summary>
        protected override void OnChangeBufferSize(int bufferSize)
        {
            if (mDelayPtr != IntPtr.Zero) Effect_Delay_Clear(mDelayPtr);
            mDelayCs.ClearBuffers();
        }

        /// <summary>
        /// The rate is truncated to int, so 44100.0 becomes 44100; samples per beat is also
        /// truncated. The native and managed calls take the two values in different argument
        /// orders.
        /// </summary>
        protected override void OnChangeSampleRate(double sampleRate)
        {
            if (mDelayPtr != IntPtr.Zero) Effect_Delay_SetSampleRate(mDelayPtr, (int)SoundEngineContext.SamplesPerBeat, (int)sampleRate);
            mDelayCs.SetSampleRate ((int)sampleRate, (int)SoundEngineContext.SamplesPerBeat);
        }

        /// <summary>
        /// Channel-count changes and MIDI events have no effect on this plugin.
        /// </summary>
        protected override void OnChangeInputChannels(int channels)
        {

        }

        protected override void OnChangeOutputChannels(int channels)
        {
        }

        protected override void OnProcessEvents(List<MidiMessage> midiMessages)
        {
        }

        /// <summary>
        /// Get0 widens the int delay time to double for the parameter system.
        /// </summary>
        private double Get0()
        {
            return DelayTime;
        }

        private void Set0(double value)
        {
            DelayTime = (int)value;
        }

        private double Get1()
        {
            return DelayVolyme;
        }

        private void Set1(double value)
        {
            DelayVolyme = value;
        }

        private double Get2()
        {
            return Band1;
        }

        private void Set2(double value)
        {
            Band1 = value;
        }

        private double Get3()
        {
            return Band2;
        }

        private void Set3(double value)
        {
            Band2 = value;
        }

        private double Get4()
        {
            return Band3;
        }

        private void Set4(double value)
        {
            Band3 = value;
        }


    }
}
