/*
 * Distortion effect with no per-instance engine. Two auto-properties, Dist and Output (defaults
 * 0.5 and 0.6, both 0 to 1 as parameters), are copied into a DistortionData block on each Process
 * call. The block is then handed to the static native routine or to the static managed
 * Effect_Distortion.Process, chosen by the global flags. Because no native handle is created,
 * nothing needs freeing and the choice of engine depends only on the flags.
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
    /// Registers the effect under the name "Distortion" and builds a new instance for each request.
    /// </summary>
    public class DistortionDescription : IDspPlugin
    {
        public DspPluginInfo GetDspPluginInfo()
        {
            return new DspPluginInfo("Distortion", DspType.Effect);
        }

        public BaseDspPluginInstance CreateDsp(RaltaToContext context, DspPluginInfo info)
        {
            return new Distortion(context, info);
        }
    }

    public class Distortion : CoreDspEffectPlugin
    {
        const double heigh = 32767;
        const double peak = 1.0 / heigh;

        public double Dist
        {
            get;
            set;
        }

        public double Output
        {
            get;
            set;
        }
        /// <summary>
        /// Passed by ref to the native function, so the field order and types set the layout it
        /// reads.
        /// </summary>
        public struct DistortionData
        {
            public int Channels;
            public int Length;
            public double Output;
            public double Dist;
        };

        /// <summary>
        /// Defaults are set before the parameters exist, and the parameter getters read them
        /// through delegates.
        /// </summary>
        public Distortion(RaltaToContext application, DspPluginInfo info)
            : base(application, info)
        {
            Dist = 0.5;
            Output = 0.6;

            CreateParameters();
            SupportAudioProcessing = true;
        }

        void CreateParameters()
        {
            // The local variable shadows the Dist property, so the lambdas use this.Dist to reach
            // the property.
            ParameterPropertiesDirect Dist = new ParameterPropertiesDirect(this);
            Dist.Label = "Dist";
            Dist.DirectGet +=
              () =>
              {
                  return this.Dist;
              };
            Dist.DirectSet += (double value) =>
                {
                    this.Dist = value;
                };
            Dist.MinValue = 0;
            Dist.MaxValue = 1.0;
            AddParameter(Dist);

            ParameterPropertiesDirect Output = new ParameterPropertiesDirect(this);
            Output.Label = "Output";
            Output.DirectGet += () =>
            {
                return this.Output;
            };
            Output.DirectSet += (double value) =>
            {
                this.Output = value;
            };
            Output.MinValue = 0;
            Output.MaxValue = 1.0;
            AddParameter(Output);
        }

        [DllImport("PrireNexSoundEngineNativeLib.dll", EntryPoint = "Effect_Distortion_Process")]
        public static extern void Effect_Distortion_Process(ref DistortionData data, double[] wav_in_left, double[] wav_in_right, double[] wav_out_left, double[] wav_out_right);

        public override Version Version
        {
            get { return DspPluginInfo.DefaultVersion; }
        }

        public override string PluginInfo
        {
            get { return global::SoundEngine3.DspPlugins.DspPluginInfo.DefaultPluginInfo; }
        }

        /// <summary>
        /// The settings are copied once per call, so a change made during processing takes effect
        /// on the next buffer.
        /// </summary>
        public override void Process(SoundEngine3.AudioProcessing.BaseAudioBuffer input, SoundEngine3.AudioProcessing.BaseAudioBuffer output)
        {
            DistortionData data;
            data.Length = input.Channels[0].Samples.Length;
            data.Output = Output;
            data.Dist = Dist;
            // Channels counts every input channel, but only channels 0 and 1 are passed, so at
            // least two are needed.
            data.Channels = input.Channels.Length;

            // Unlike the handle-based effects, there is no pointer check here; the native entry
            // point is static, so the flags alone choose the path.
            if (NativeSoundEngineDllImport.UseBenchmarking)
            {
                ProfilerMeter.Start1("Distortion");
                Effect_Distortion_Process(ref data, input.Channels[0].Samples, input.Channels[1].Samples, output.Channels[0].Samples, output.Channels[1].Samples);
                ProfilerMeter.Stop1("Distortion");

                ProfilerMeter.Start2("Distortion");
                Effect_Distortion.Process(ref data, input.Channels[0].Samples, input.Channels[1].Samples, output.Channels[0].Samples, output.Channels[1].Samples);
                ProfilerMeter.Stop2("Distortion");
                return;
            }

            if (NativeSoundEngineDllImport.UseNativeProcessing)
            {
                Effect_Distortion_Process(ref data, input.Channels[0].Samples, input.Channels[1].Samples, output.Channels[0].Samples, output.Channels[1].Samples);
                return;
            }

            Effect_Distortion.Process(ref data, input.Channels[0].Samples, input.Channels[1].Samples, output.Channels[0].Samples, output.Channels[1].Samples);
        }

        protected override void OnProcessEvents(List<MidiMessage> midiMessages)
        {
        }
    }
}
