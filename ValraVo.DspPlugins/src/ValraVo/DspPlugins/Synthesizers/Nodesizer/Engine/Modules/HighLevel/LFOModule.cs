/*
 * Produces a low-frequency modulation signal. It hands the per-sample Frequency, Amplitude and
 * Amplitude offset arrays, the sync setting, the tempo and the transport position to an oscillator
 * routine. That routine is the native library export when native processing is enabled, and the
 * managed fallback otherwise; both receive the same arguments. The running sample position is
 * passed by reference, so each block continues where the last one stopped. The optional waveform
 * input supplies the waveform buffer.
 */
using System.Runtime.InteropServices;

using RaltaTo.Core;

using ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine;
using ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.Modules;

namespace ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.Modules.HighLevel
{
    [ModuleDisplay("LFO")]
    public class LFOModule : BaseModule
    {
        /// <summary>
        /// Oscillator position passed by reference to the processing routine. It holds the state
        /// that carries over between blocks.
        /// </summary>
        double mCurrentSample;

        public readonly ModuleOutput Output;
        public readonly ModuleInput InWaveform;

        /// <summary>
        /// Each member's integer value is what Process passes as the sync argument; Off passes 0.
        /// </summary>
        public enum FrequencySync
        {
            Off = 0,
            _1of8 = 8000,
            _2of8 = 4000,
            _3of8 = 3000,
            _4of8 = 2000,
            _6of8 = 1500,
            _1 = 1000,
            _2of1 = 500,
            _3of1 = 330,
            _4of1 = 250,
            _8of1 = 125
        }

        /// <summary>
        /// Native entry point. The callee fills the [Out] output array and updates currentSample in
        /// place.
        /// </summary>
        [DllImport("PrireNexSoundEngineNativeLib.dll", EntryPoint = "Common_Modulizer_LFO_Process")]
        public extern static void Common_Modulizer_LFO_Process(
          [In]int length,
          [In]int waveformBufferLength,
          ref double currentSample,
          double sync,
          double sync_position,
          double tempo,
          [In]double[] frequency,
          [In]double[] amplitude,
          [In]double[] amplitudeOffset,
          [In]double[] waveForm,
          [Out]double[] output,
          [In]double sampleRate);


        public InputModuleParameter Frequency { get; private set; }
        public InputModuleParameter Amplitude { get; private set; }
        public InputModuleParameter AmplitudeOffset { get; private set; }
        public InputModuleEnumParameter<FrequencySync> FrequencySyncer { get; private set; }

        public LFOModule(ModuleManager manager) : base(manager)
        {
            AddOutput(Output = new ModuleOutput("Output", IOType.Audio, this));

            Frequency = new InputModuleParameter(this, "Freq", 10, IOType.Audio)
            {
                Label = "Frequency",
                MinValue = 0,
                MaxValue = 40
            };
            AddModuleParameter(Frequency);

            Amplitude = new InputModuleParameter(this, "Amp", 1, IOType.Audio)
            {
                Label = "Amplitude",
                MinValue = 0,
                MaxValue = 1
            };
            AddModuleParameter(Amplitude);

            AmplitudeOffset = new InputModuleParameter(this, "AmpOf", 0, IOType.Audio)
            {
                Label = "Amplitude offset",
                MinValue = -1,
                MaxValue = 1
            };
            AddModuleParameter(AmplitudeOffset);

            FrequencySyncer = new InputModuleEnumParameter<FrequencySync>(this, "Sync", 0, IOType.Audio)
            {
                Label = "Frequency Sync"
            };
            AddModuleParameter(FrequencySyncer);


            InWaveform = new ModuleInput("Wav", "Waveform", IOType.Waveform, this);
            AddInput(InWaveform);
        }

        public override void Process()
        {
            var Output = this.Output;
            // Without a waveform connection, null is passed as the waveform buffer.
            var input = this.InWaveform.IsConnected ? InWaveform.FromOutput.AudioBuffer.Buffer : null;

            // Transport position converted from PPQ to samples and passed as the sync position.
            double currentPosition = SoundEngineContext.PPQ_To_Samples(SoundEngineContext.PpqPosition);

            if (DefaultDspPluginsLib.NativeSoundEngineDllImport.UseNativeProcessing)
            {
                // Output.AudioBuffer.Length sets how many samples are produced, and the constant
                // 1000 is passed as the waveform buffer length.
                Common_Modulizer_LFO_Process(Output.AudioBuffer.Length,
                    1000,
                    ref mCurrentSample,
                    (int)FrequencySyncer.EnumValue,
                    currentPosition,
                    SoundEngineContext.Tempo,
                    Frequency.Values,
                    Amplitude.Values,
                    AmplitudeOffset.Values,
                    input,
                    Output.AudioBuffer.Buffer,
                    SoundEngineContext.SampleRate);
            }
            else
            {
                // Managed path with the identical argument list, so both calls must change
                // together if the signature changes.
                DefaultDspPluginsLib.Depricated.Common_Modulizer_LFO.Process(Output.AudioBuffer.Length,
                    1000,
                    ref mCurrentSample,
                    (int)FrequencySyncer.EnumValue,
                    currentPosition,
                    SoundEngineContext.Tempo,
                    Frequency.Values,
                    Amplitude.Values,
                    AmplitudeOffset.Values,
                    input,
                    Output.AudioBuffer.Buffer,
                    SoundEngineContext.SampleRate);
            }
        }
    }
}
