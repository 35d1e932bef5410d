/*
 * Wraps one FilterFlanger per output channel behind four plugin parameters and runs each channel's
 * samples through its own filter. The four properties write every change to all filters and read
 * back from the first one, so the filters stay in step. The constructor starts with a single
 * filter holding default settings. OnChangeOutputChannels later rebuilds the array at the new
 * channel count and re-applies the current settings. Process then pairs input and output channel i
 * with filter i.
 */
using System;
using System.Collections.Generic;

using SoundEngine3.AudioContent;
using SoundEngine3.AudioProcessing;
using SoundEngine3.AudioProcessing.Filters;
using SoundEngine3.DspPlugins;
using SoundEngine3.DspPlugins.Meta;
using SoundEngine3.MIDI.Meta;

using RaltaTo.Core;
using RaltaTo.Core.DspPlugins;

namespace PrireNex.DefaultDspPlugins.Effects
{
    public class Flanger : CoreDspEffectPlugin
    {
        /// <summary>
        /// Separate filter objects, one per channel, with the array index matching the channel
        /// index used in Process.
        /// </summary>
        private FilterFlanger[] flangers;

        public double Flanging
        {
            get
            {
                // Reads only the first filter, which is enough because the setter writes the same
                // value to every filter.
                return flangers[0].DelayTime;
            }
            set
            {
                foreach (var f in flangers)
                {
                    f.DelayTime = value;
                }
            }
        }

        public int Buffer
        {
            get
            {
                return flangers[0].BufferLength;
            }
            set
            {
                foreach (var f in flangers)
                {
                    f.BufferLength = value;
                }
            }
        }

        public double Feedback
        {
            get
            {
                return flangers[0].Feedback;
            }
            set
            {
                foreach (var f in flangers)
                {
                    f.Feedback = value;
                }
            }
        }

        public double Output
        {
            get
            {
                return flangers[0].Output;
            }
            set
            {
                foreach (var f in flangers)
                {
                    f.Output = value;
                }
            }
        }

        public Flanger(RaltaToContext application, DspPluginInfo info)
            : base(application, info)
        {
            //init filters
            flangers = new FilterFlanger[1];
            // Sized from the engine's current buffer size; the values set below are what the
            // parameters report until the host changes them.
            flangers[0] = new FilterFlanger(SoundEngineContext.BufferSize);
            flangers[0].DelayTime = 1.0;
            flangers[0].Feedback = 0.5;
            flangers[0].Output = 0.8;
            flangers[0].BufferLength = 512;

            // Parameters are created only after flangers[0] exists, because their getters read it.
            CreateParameters();

            SupportAudioProcessing = true;
        }

        private void CreateParameters()
        {
            ParameterPropertiesDirect flanging = new ParameterPropertiesDirect(this);
            flanging.Label = "Flanging";
            flanging.DirectGet += () =>
            {
                return Flanging;
            };
            flanging.DirectSet += (double value) =>
            {
                Flanging = value;
            };
            flanging.MinValue = 0.001;
            flanging.MaxValue = 1;
            AddParameter(flanging);

            ParameterPropertiesDirect buffer = new ParameterPropertiesDirect(this);
            buffer.Label = "Buffer";
            buffer.DirectGet += () =>
            {
                return Buffer;
            };
            buffer.DirectSet += (double value) =>
            {
                // The host supplies a double and the cast truncates, so 511.9 becomes 511;
                // IsInteger and the 1 to 1024 range below describe the parameter as
                // whole-numbered.
                Buffer = (int)value;
            };
            buffer.MinValue = 1;
            buffer.MaxValue = 1024;
            buffer.IsInteger = true;
            AddParameter(buffer);

            ParameterPropertiesDirect feedback = new ParameterPropertiesDirect(this);
            feedback.Label = "Feedback";
            feedback.DirectGet += () =>
            {
                return Feedback;
            };
            feedback.DirectSet += (double value) =>
            {
                Feedback = value;
            };
            feedback.MinValue = 0.001;
            feedback.MaxValue = 0.9;
            AddParameter(feedback);

            ParameterPropertiesDirect output = new ParameterPropertiesDirect(this);
            output.Label = "Output";
            output.DirectGet += () =>
            {
                return Output;
            };
            output.DirectSet += (double value) =>
            {
                Output = value;
            };
            output.MinValue = 0.0;
            output.MaxValue = 1;
            AddParameter(output);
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
            var channels = input.Channels.Length;
            for (var i = 0; i < channels; i++)
            {
                var inCh = input.Channels[i];
                var outCh = output.Channels[i];
                // Filter i serves channel i, so the filter array needs at least as many entries as
                // the input has channels.
                flangers[i].Process(inCh.Samples, outCh.Samples);
            }
        }

        protected override void OnChangeBufferSize(int bufferSize)
        {
        }

        protected override void OnChangeSampleRate(double sampleRate)
        {
        }

        protected override void OnChangeInputChannels(int channels)
        {
        }

        protected override void OnChangeOutputChannels(int channels)
        {
            // The current settings are saved before the array is replaced, because afterwards the
            // getters would read flangers[0] of a fresh filter.
            var feedback = Feedback;
            var flanging = Flanging;
            var buffer = Buffer;
            var output = Output;

            flangers = new FilterFlanger[channels];
            for (int i = channels - 1; i >= 0; i--)
            {
                flangers[i] = new FilterFlanger(SoundEngineContext.BufferSize);
            }

            // Writing through the properties copies each saved value to every new filter, e.g. a
            // Feedback of 0.5 lands on both filters of a stereo output.
            Feedback = feedback;
            Flanging = flanging;
            Buffer = buffer;
            Output = output;
        }

        protected override void OnProcessEvents(List<MidiMessage> midiMessages)
        {
        }

        #endregion
    }
}
