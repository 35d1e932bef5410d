using System;
using SoundEngine3.AudioProcessing;
using SoundEngine3.DspPlugins;

namespace RaltaTo.Core.DspPlugins
{
    /// <summary>
    /// An effect of the program's own: it changes the buffer it is given in Process. A format
    /// change reaches it through the OnChange hooks, which do nothing unless overridden.
    /// </summary>
    public abstract class CoreDspEffectPlugin : CoreDspPlugin
    {
        protected CoreDspEffectPlugin(RaltaToContext coreContext, DspPluginInfo dspPlugin)
            : base(coreContext, dspPlugin)
        {
        }

        public sealed override void ChangeBufferSize(int bufferSize)
        {
            OnChangeBufferSize(bufferSize);
        }

        public sealed override void ChangeSampleRate(double sampleRate)
        {
            OnChangeSampleRate(sampleRate);
        }

        public sealed override void ChangeInputChannels(int channels)
        {
            OnChangeInputChannels(channels);
        }

        public sealed override void ChangeOutputChannels(int channels)
        {
            OnChangeOutputChannels(channels);
        }

        protected virtual void OnChangeBufferSize(int bufferSize)
        {
        }

        protected virtual void OnChangeSampleRate(double sampleRate)
        {
        }

        protected virtual void OnChangeInputChannels(int channels)
        {
        }

        protected virtual void OnChangeOutputChannels(int channels)
        {
        }

        /// <summary>
        /// An effect makes no sound of its own; it works through Process(input, output).
        /// </summary>
        public override BaseAudioBuffer OnProcessOutput()
        {
            throw new NotSupportedException("An effect processes through Process(input, output).");
        }
    }
}
