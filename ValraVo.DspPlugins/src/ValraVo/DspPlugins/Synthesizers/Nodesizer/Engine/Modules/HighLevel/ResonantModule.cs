/*
 * Applies a two-pole resonant low-pass filter to the audio input, with cutoff and resonance read
 * per sample from two further audio inputs. All three inputs must be connected; otherwise the
 * output buffer is not written.
 */
using RaltaTo.Core;

namespace ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.Modules.HighLevel
{
    [ModuleDisplay("Resonance")]
    public class ResonantModule : BaseModule
    {
        /// <summary>
        /// Filter state: buf0 and buf1 are the two stage outputs, kept across blocks. fb is the
        /// feedback amount, recomputed per sample.
        /// </summary>
        double fb;
        double buf0;
        double buf1;

        public readonly ModuleInput InputResonant;
        public readonly ModuleInput InputCutoff;
        public readonly ModuleInput Input;
        public readonly ModuleOutput Output;

        public ResonantModule(ModuleManager manager)
            : base(manager)
        {
            AddInput(InputResonant = new ModuleInput("Resonance", IOType.Audio, this));
            AddInput(InputCutoff = new ModuleInput("Cutoff", IOType.Audio, this));
            AddInput(Input = new ModuleInput("Input", IOType.Audio, this));
            AddOutput(Output = new ModuleOutput("Output", IOType.Audio, this));
        }

        public override void Process()
        {
            if (Input.IsConnected && InputCutoff.IsConnected && InputResonant.IsConnected)
            {
                int length = Input.FromOutput.AudioBuffer.Length;

                double[] cutoffBuffer = InputCutoff.FromOutput.AudioBuffer.Buffer;
                double[] resonantBuffer = InputResonant.FromOutput.AudioBuffer.Buffer;
                double[] inputBuffer = Input.FromOutput.AudioBuffer.Buffer;
                double[] outputBuffer = Output.AudioBuffer.Buffer;

                for (int i = 0; i < length; i++)
                {
                    double cutoff = cutoffBuffer[i];
                    double resonant = resonantBuffer[i];

                    // Both values are passed to Limit with bounds 0.01 and 0.99. Keeping cutoff
                    // below 1 keeps 1 - cutoff nonzero in the feedback term.
                    Limit(ref cutoff, 0.01, 0.99);
                    Limit(ref resonant, 0.01, 0.99);

                    // Example: cutoff 0.5 and resonance 0.5 give fb = 0.5 + 0.5 / 0.5 = 1.5. The
                    // first stage is driven by the input plus fb times the difference between the
                    // stages, and the second stage smooths the first.
                    fb = resonant + resonant / (1.0 - cutoff);
                    buf0 += cutoff * (inputBuffer[i] - buf0 + fb * (buf0 - buf1));
                    buf1 += cutoff * (buf0 - buf1);

                    outputBuffer[i] = buf1;
                }
            }
        }
    }
}
