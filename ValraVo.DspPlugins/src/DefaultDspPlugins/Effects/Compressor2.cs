/*
 * Registers a stereo compressor plugin and, for each audio block, copies eight user parameters
 * plus block length and sample rate into a CompressorData struct. That struct is passed by
 * reference, together with the left and right input and output sample arrays, to either a native
 * library function or the managed Effect_Compressor.Process. Global flags on
 * NativeSoundEngineDllImport pick the path: benchmarking runs and times both, otherwise native or
 * managed runs alone. The struct is an instance field, so it persists between blocks.
 */
using DefaultDspPlugins.Effects;
using DefaultDspPluginsLib;
using DefaultDspPluginsLib.Depricated;
using SoundEngine3.AudioContent;
using SoundEngine3.AudioProcessing;
using SoundEngine3.DspPlugins;
using SoundEngine3.DspPlugins.Meta;
using SoundEngine3.MIDI.Meta;
using System;
using System.Collections.Generic;
using PrireNex.DefaultDspPlugins.Effects;
using RaltaTo.Core;
using RaltaTo.Core.DspPlugins;
using RaltaTo.Core.Utils;
using RaltaTo.DspPlugins;

namespace DefaultDspPlugins.Effects
{
    /// <summary>
    /// Factory used by the host: it reports the plugin as an effect named "Compressor" and builds a
    /// new Compressor for each request.
    /// </summary>
    public class CompressorDescription : IDspPlugin
    {
        public DspPluginInfo GetDspPluginInfo()
        {
            return new DspPluginInfo("Compressor", DspType.Effect);
        }

        public BaseDspPluginInstance CreateDsp(RaltaToContext context, DspPluginInfo info)
        {
            return new Compressor(context, info);
        }
    }

    /// <summary>
    /// http://www.kvraudio.com/forum/viewtopic.php?f=33&t=337601
    /// </summary>
    public class Compressor : CoreDspEffectPlugin
    {
        /// <summary>
        /// Attack time in ms
        /// </summary>
        SimpleParameter mAttack;

        /// <summary>
        /// Release time in ms
        /// </summary>
        SimpleParameter mRelease;

        /// <summary>
        /// Lookahead time in ms
        /// </summary>
        SimpleParameter mLookahead;

        /// <summary>
        /// Root-mean-square window width in ms
        /// </summary>
        SimpleParameter mRMS;

        /// <summary>
        /// Threshold in % [0..100]
        /// </summary>
        SimpleParameter mThreshold;

        /// <summary>
        /// Compression slope in % [0..100]
        /// </summary>
        SimpleParameter mSlope;

        /// <summary>
        /// Gain factors in 0..2 with default 1, copied unchanged into CompressorData on every
        /// block.
        /// </summary>
        SimpleParameter mInputGain;
        SimpleParameter mOutputGain;

        /// <summary>
        /// Parameter block shared with the native routine; C# marshals struct fields sequentially
        /// in declaration order by default, so field order and types here must stay in step with
        /// what the native side reads.
        /// </summary>
        public struct CompressorData
        {
            public int n;
            public double threshold;
            public double slope;
            public int sr;
            public double tla;
            public double twnd;
            public double tatt;
            public double trel;
            /// <summary>
            /// Process never assigns this field, so whatever value the called routine leaves here
            /// is carried into the next block.
            /// </summary>
            public double env;
            public double inputGain;
            public double outputGain;
        }


        /// <summary>
        /// The native library is resolved on the first call; if it cannot be loaded that call
        /// throws, which only matters when native processing or benchmarking is switched on.
        /// </summary>
        [System.Runtime.InteropServices.DllImportAttribute("PrireNexSoundEngineNativeLib.dll")]
        public static extern void Effect_Compressor_Process(ref CompressorData data, double[] in_left, double[] in_right, double[] out_left, double[] out_right);


        CompressorData data;

        public Compressor(RaltaToContext soundEngineContext, DspPluginInfo dspPlugin)
            : base(soundEngineContext, dspPlugin)
        {
            mAttack = new SimpleParameter(this)
            {
                Label = "Attack ms",
                MinValue = 0.01,
                MaxValue = 10,
                RawValue = 0.1,
            };
            AddParameter(mAttack);

            mRelease = new SimpleParameter(this)
            {
                Label = "Release ms",
                MinValue = 1,
                MaxValue = 2000,
                RawValue = 300,
            };
            AddParameter(mRelease);

            mLookahead = new SimpleParameter(this)
            {
                Label = "Lookahead ms",
                MinValue = 1,
                MaxValue = 100,
                RawValue = 3,
            };
            AddParameter(mLookahead);

            mRMS = new SimpleParameter(this)
            {
                Label = "RMS window width ms",
                MinValue = 1,
                MaxValue = 10,
                RawValue = 1,
            };
            AddParameter(mRMS);

            mThreshold = new SimpleParameter(this)
            {
                Label = "Threshold %",
                MinValue = 0,
                MaxValue = 100,
                RawValue = 50,
            };
            AddParameter(mThreshold);

            mSlope = new SimpleParameter(this)
            {
                Label = "Slope %",
                MinValue = 0,
                MaxValue = 100,
                RawValue = 50,
            };
            AddParameter(mSlope);

            mInputGain = new SimpleParameter(this)
            {
                Label = "Input gain",
                MinValue = 0,
                MaxValue = 2,
                RawValue = 1,
            };
            AddParameter(mInputGain);

            mOutputGain = new SimpleParameter(this)
            {
                Label = "Output gain",
                MinValue = 0,
                MaxValue = 2,
                RawValue = 1,
            };
            AddParameter(mOutputGain);

            SupportAudioProcessing = true;
        }

        public override Version Version
        {
            get { return DspPluginInfo.DefaultVersion; }
        }

        public override string PluginInfo
        {
            get { return DspPluginInfo.DefaultPluginInfo; }
        }

        /// <summary>
        /// MIDI events are ignored; the compressor reacts only to audio.
        /// </summary>
        protected override void OnProcessEvents(List<MidiMessage> midiMessages)
        {

        }

        /// <summary>
        /// Assumes both buffers have at least two channels: channels 0 and 1 are read without
        /// checks.
        /// </summary>
        public override void Process(BaseAudioBuffer input, BaseAudioBuffer output)
        {
            var in_left = input.Channels[0].Samples;
            var in_right = input.Channels[1].Samples;

            var out_left = output.Channels[0].Samples;
            var out_right = output.Channels[1].Samples;

            // Block length comes from the left input alone, so the right input and both outputs
            // are expected to be at least as long.
            data.n = in_left.Length;
            data.threshold = mThreshold.RawValue;
            data.slope = mSlope.RawValue;
            // The sample rate is truncated to int, e.g. 44100.0 stays 44100 while 22050.5 becomes
            // 22050.
            data.sr = (int)SoundEngineContext.SampleRate;
            data.tla = mLookahead.RawValue;
            data.twnd = mRMS.RawValue;
            data.tatt = mAttack.RawValue;
            data.trel = mRelease.RawValue;
            data.inputGain = mInputGain.RawValue;
            data.outputGain = mOutputGain.RawValue;

            // Both implementations run on the same input, into the same output arrays and the same
            // data. The managed pass writes last, so its output is what leaves the block, and
            // profiler meters 1 and 2 keep native and managed timing apart.
            if (NativeSoundEngineDllImport.UseBenchmarking)
            {
                ProfilerMeter.Start1("Compressor");
                Effect_Compressor_Process(ref data, in_left, in_right, out_left, out_right);
                ProfilerMeter.Stop1("Compressor");

                ProfilerMeter.Start2("Compressor");
                Effect_Compressor.Process(ref data, in_left, in_right, out_left, out_right);
                ProfilerMeter.Stop2("Compressor");
                return;
            }

            if (NativeSoundEngineDllImport.UseNativeProcessing)
            {
                Effect_Compressor_Process(ref data, in_left, in_right, out_left, out_right);
                return;
            }


            Effect_Compressor.Process(ref data, in_left, in_right, out_left, out_right);
        }
    }
}
