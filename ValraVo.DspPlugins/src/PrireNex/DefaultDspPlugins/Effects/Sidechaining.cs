/*
 * Tempo-synced sidechain ducking for stereo buffers, backed by a managed kernel that always exists
 * and a native instance created only if native processing or benchmarking is on at construction.
 * Four clamped parameters feed Update, which pushes volume, fallback start, curve, distance and
 * the sample length of PpqResolution into both kernels and then refreshes any attached UI. Process
 * reruns Update when the tempo has changed, finds the playhead's position within one PpqResolution
 * period and picks the benchmark, native or managed path. While the transport is stopped, input is
 * copied straight to output.
 */
using System;
using System.Collections.Generic;
using SoundEngine3.AudioContent;
using SoundEngine3.DspPlugins.Meta;
using DefaultDspPluginsLib.Depricated;
using SoundEngine3.AudioProcessing.Generators;
using RaltaTo.Core.Utils;
using RaltaTo.Core;
using RaltaTo.Core.DspPlugins;
using SoundEngine3.DspPlugins;
using SoundEngine3.AudioProcessing;
using SoundEngine3.MIDI.Meta;
using DefaultDspPluginsLib;
using System.Runtime.InteropServices;

namespace PrireNex.DefaultDspPlugins.Effects
{
    public class Sidechaining : CoreDspEffectPlugin
    {
        /// <summary>
        /// These entry points are only called with a handle from Effect_SideChaining_Create, and
        /// only when that handle is non-zero.
        /// </summary>
        [DllImport("PrireNexSoundEngineNativeLib.dll")]
        public static extern IntPtr Effect_SideChaining_Create();

        [DllImport("PrireNexSoundEngineNativeLib.dll")]
        public static extern void Effect_SideChaining_Delete(IntPtr ptr);

        [DllImport("PrireNexSoundEngineNativeLib.dll")]
        public static extern void Effect_SideChaining_Setup(IntPtr ptr, double volume, double fallback, double curve, double distance, int samplesPerBeat);

        [DllImport("PrireNexSoundEngineNativeLib.dll")]
        public static extern void Effect_SideChaining_Process(IntPtr ptr, double sideChainPosition, int length, double[] wav_in_left, double[] wav_in_right, double[] wav_out_left, double[] wav_out_right);

        private ISidechainingUI mUI;
        /// <summary>
        /// Stays IntPtr.Zero unless the native instance was created; every native call checks this
        /// first.
        /// </summary>
        private IntPtr mSideChainingPtr;
        private Effect_SideChaining mSideChanining;

        public EnvelopeManager2 EnvelopeManager => mSideChanining.EnvelopeManager;

        /// <summary>
        /// Parameter values, read and written only through the delegates registered in
        /// CreateParameters; each setter clamps before storing.
        /// </summary>
        double mVolyme, mFallback, mFallbackCurve, mFallbackDistance;
        public ParameterPropertiesDirect volyme, fallback, fallbackCurve, fallbackDistance;
        #region Properties
        public double Volume => mVolyme;
        

        #endregion
        public Sidechaining(RaltaToContext application, DspPluginInfo info)
            : base(application, info)
        {
            // The flags are read only here, so turning them on later leaves this instance without
            // a native handle, and it keeps using the managed kernel.
            if (NativeSoundEngineDllImport.UseNativeProcessing || NativeSoundEngineDllImport.UseBenchmarking)
                mSideChainingPtr = Effect_SideChaining_Create();
            mSideChanining = new Effect_SideChaining();
            // Must follow creation of the managed kernel, because every setter registered there
            // calls Update, which uses mSideChanining.
            CreateParameters();
            SupportAudioProcessing = true;
        }

        ~Sidechaining()
        {
            // Frees the native instance only if one was created.
            if (mSideChainingPtr != IntPtr.Zero) Effect_SideChaining_Delete(mSideChainingPtr);
        }

        public void SetUI(ISidechainingUI ui)
        {
            // May stay null; Update then skips the UI refresh.
            mUI = ui;
        }
        void CreateParameters()
        {
            volyme = new ParameterPropertiesDirect(this);
            volyme.Label = "Volyme";
            volyme.DirectGet += () => mVolyme;
            volyme.DirectSet += (value) =>
            {
                // Min then Max clamps to 0..1, so 1.5 stores 1 and -0.3 stores 0; Update runs
                // after every set, even when the value is unchanged.
                value = Math.Min(value, 1);
                value = Math.Max(value, 0);
                mVolyme = value;
                Update();
            };
            volyme.MinValue = 0;
            volyme.MaxValue = 1;
            AddParameter(volyme);


            fallback = new ParameterPropertiesDirect(this);
            fallback.Label = "Fallback";
            fallback.DirectGet += () => mFallback;
            fallback.DirectSet += (value) =>
            {
                value = Math.Min(value, 1);
                value = Math.Max(value, 0);
                mFallback = value;
                Update();
            };
            fallback.MinValue = 0;
            fallback.MaxValue = 1;
            AddParameter(fallback);

            fallbackCurve = new ParameterPropertiesDirect(this);
            fallbackCurve.Label = "Fallback curve";
            fallbackCurve.DirectGet += () => mFallbackCurve;
            fallbackCurve.DirectSet += (value) =>
            {
                value = Math.Min(value, 1);
                // Curve is the only parameter allowed below zero: -1.4 stores -1, while 0.5 stays
                // 0.5.
                value = Math.Max(value, -1);
                mFallbackCurve = value;
                Update();
            };
            fallbackCurve.MinValue = -1;
            fallbackCurve.MaxValue = +1;
            AddParameter(fallbackCurve);

            fallbackDistance = new ParameterPropertiesDirect(this);
            fallbackDistance.Label = "Fallback distance";
            fallbackDistance.DirectGet += () => mFallbackDistance;
            fallbackDistance.DirectSet += (value) =>
            {
                value = Math.Min(value, 1);
                value = Math.Max(value, 0);
                mFallbackDistance = value;
                Update();
            };
            fallbackDistance.MinValue = 0;
            fallbackDistance.MaxValue = 1;
            AddParameter(fallbackDistance);

            // DEFAULT VALUES
            volyme.RawValue = 1;
            // With fallback at 0.9, Update hands the kernels a fallback start of 1 - 0.9 = 0.1.
            fallback.RawValue = 0.9;
            fallbackCurve.RawValue = 0.2;
            fallbackDistance.RawValue = 0.0;
        }

        /// <summary>
        /// Tempo seen by the last Update; Process compares against it to rerun Update when the
        /// tempo changes between buffers.
        /// </summary>
        private double m_last_tempo = 0;
        private void Update()
        {
            // The kernels take the point where fallback starts, which is the complement of the
            // parameter: fallback 0.9 gives 0.1.
            double fallbackStart = 1 - mFallback;
            // Sample length of one PpqResolution period, truncated to whole samples and passed as
            // the samplesPerBeat argument.
            int samples = (int)SoundEngineContext.PPQ_To_Samples(SoundEngineContext.PpqResolution);
            mSideChanining.Setup(mVolyme, fallbackStart, 
                mFallbackCurve, mFallbackDistance, samples);
            m_last_tempo = SoundEngineContext.Tempo;
            // Both kernels get the same settings, so either processing path runs with identical
            // values.
            if (mSideChainingPtr != IntPtr.Zero) Effect_SideChaining_Setup(mSideChainingPtr, mVolyme, fallbackStart,
                mFallbackCurve, mFallbackDistance, samples);
            if (mUI != null)
            {
                mUI.Update();
                mUI.RequestRender();
            }
        }
        public override void Process(BaseAudioBuffer input, BaseAudioBuffer output)
        {
            // Requires at least two channels on both buffers, with channel 0 as left and channel 1
            // as right.
            double[] wav_in_left = input.Channels[0].Samples;
            double[] wav_in_right = input.Channels[1].Samples;
            double[] wav_out_left = output.Channels[0].Samples;
            double[] wav_out_right = output.Channels[1].Samples;
            // Exact comparison: any tempo change, however small, reruns Update before this buffer
            // is processed.
            if (m_last_tempo != SoundEngineContext.Tempo)
            {
                Update();
            }
            if (SoundEngineContext.IsPlaying)
            {
                // Length of one buffer in PPQ, used to step the position back by one buffer.
                double diff = SoundEngineContext.Samples_To_PPQ(SoundEngineContext.BufferSize);
                // Folds the position into one PpqResolution period and adds a period so it is
                // never negative, since C# % keeps the sign of the dividend. With resolution 960,
                // position 2000 and diff 100 give 1900 % 960 + 960 = 1900; position 50 and diff
                // 100 give -50 + 960 = 910.
                double ppqPos = (SoundEngineContext.PpqPosition - diff) % SoundEngineContext.PpqResolution + SoundEngineContext.PpqResolution;
                double sideChainPosition = SoundEngineContext.PPQ_To_Samples(ppqPos);
                // Benchmark mode runs both kernels on the same buffers, timing native in slot 1
                // and managed in slot 2, with the managed kernel running second.
                if (NativeSoundEngineDllImport.UseBenchmarking && mSideChainingPtr != IntPtr.Zero)
                {
                    ProfilerMeter.Start1("SideChaning");
                    Effect_SideChaining_Process(mSideChainingPtr, sideChainPosition, wav_in_left.Length, wav_in_left, wav_in_right, wav_out_left, wav_out_right);
                    ProfilerMeter.Stop1("SideChaning");

                    ProfilerMeter.Start2("SideChaning");
                    mSideChanining.Process(sideChainPosition, wav_in_left, wav_in_right, wav_out_left, wav_out_right);
                    ProfilerMeter.Stop2("SideChaning");
                }
                else if (NativeSoundEngineDllImport.UseNativeProcessing && mSideChainingPtr != IntPtr.Zero)
                {
                    Effect_SideChaining_Process(mSideChainingPtr, sideChainPosition, wav_in_left.Length, wav_in_left, wav_in_right, wav_out_left, wav_out_right);

                }
                else
                {
                    // Used whenever no native instance exists, whatever the flags say.
                    mSideChanining.Process(sideChainPosition, wav_in_left, wav_in_right, wav_out_left, wav_out_right);
                }
            }
            else
            {
                // Pass-through while stopped; both copies use the left input's length, so the
                // channels must be equally long.
                Array.Copy(wav_in_left, wav_out_left, wav_in_left.Length);
                Array.Copy(wav_in_right, wav_out_right, wav_in_left.Length);
            }


        }

        public override Version Version => DspPluginInfo.DefaultVersion;
        public override string PluginInfo => DspPluginInfo.DefaultPluginInfo;

        public override void Dispose()
        {
        }

        protected override void OnProcessEvents(List<MidiMessage> midiMessages)
        {
        }

        protected override void OnChangeBufferSize(int bufferSize)
        {
            // Recomputes settings through Update, as on a tempo change.
            Update();
        }

        protected override void OnChangeSampleRate(double sampleRate)
        {
            Update();
        }

        protected override void OnChangeInputChannels(int channels)
        {

        }

        protected override void OnChangeOutputChannels(int channels)
        {
        }
    }
}
