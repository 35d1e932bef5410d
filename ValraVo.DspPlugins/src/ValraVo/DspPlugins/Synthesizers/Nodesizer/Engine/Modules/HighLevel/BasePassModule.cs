/*
 * Runs one audio input through a second-order recursive filter whose coefficients a derived class
 * computes. For each sample, Process reads the frequency and resonance parameter values and clamps
 * them. It recomputes the coefficients only when either value or the sample rate differs from the
 * stored fields, then applies the difference equation. The last two inputs and outputs carry over
 * from one Process call to the next.
 */
using System;

namespace ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.Modules.HighLevel
{
    /// <summary>
    /// Second-order resonant filter of one audio input. A derived filter sets the coefficients
    /// for a cutoff frequency (Hz) and a resonance (sqrt 2 for none, down to 0.1 for much) in
    /// InitializeLowPass; each sample is then
    /// out = a1·in + a2·in[-1] + a3·in[-2] − b1·out[-1] − b2·out[-2].
    /// </summary>
    abstract class BasePassModule : BaseModule
    {
        protected double resonance, frequency, c, a1, a2, a3, b1, b2;
        protected int sampleRate;

        /// <summary>
        /// Filter memory: the previous two inputs and outputs. Because they persist between Process
        /// calls, consecutive blocks are filtered as one continuous stream.
        /// </summary>
        double mIn1, mIn2, mOut1, mOut2;

        public readonly ModuleInput Input;
        public readonly ModuleOutput Output;
        public readonly InputModuleParameter ParameterFrequency;
        public readonly InputModuleParameter ParameterResonance;

        protected BasePassModule(ModuleManager manager)
            : base(manager)
        {
            AddInput(Input = new ModuleInput("In", "Input", IOType.Audio, this));
            AddOutput(Output = new ModuleOutput("Out", "Output", IOType.Audio, this));

            ParameterFrequency = new InputModuleParameter(this, "Frq", 1000, IOType.Audio)
            {
                Label = "Frequency",
                MinValue = 20,
                MaxValue = 18000
            };
            AddModuleParameter(ParameterFrequency);

            ParameterResonance = new InputModuleParameter(this, "Res", 1.0, IOType.Audio)
            {
                Label = "Resonance",
                MinValue = 0.1,
                MaxValue = 1.41
            };
            AddModuleParameter(ParameterResonance);
        }

        protected abstract void InitializeLowPass(double frequency, int sampleRate, double resonance);

        public override void Process()
        {
            double[] output = Output.AudioBuffer.Buffer;
            if (!Input.IsConnected)
            {
                // With no input connected the output is silent, and the filter memory keeps its
                // old values.
                Output.AudioBuffer.Clear();
                return;
            }

            double[] input = Input.FromOutput.AudioBuffer.Buffer;
            double[] frequencies = ParameterFrequency.Values;
            double[] resonances = ParameterResonance.Values;
            int rate = (int)SoundEngineContext.SampleRate;
            int length = Math.Min(input.Length, output.Length);

            for (int i = 0; i < length; i++)
            {
                // The cutoff stays below the Nyquist frequency and the resonance in its range.
                double f = frequencies[i < frequencies.Length ? i : 0];
                // A parameter buffer shorter than the block falls back to its first value, so a
                // one-sample buffer gives one value for the whole block.
                double r = resonances[i < resonances.Length ? i : 0];
                // At a rate of 44100 the cutoff is capped at 19845 Hz. The floor of 10 is below
                // the parameter's own minimum of 20.
                Limit(ref f, 10, rate * 0.45);
                Limit(ref r, 0.1, 1.41);
                // This check compares against the protected fields. Unless InitializeLowPass
                // stores f, rate and r in them, the coefficients are recomputed on every sample.
                if (f != frequency || r != resonance || rate != sampleRate)
                {
                    InitializeLowPass(f, rate, r);
                }

                double x = input[i];
                double y = a1 * x + a2 * mIn1 + a3 * mIn2 - b1 * mOut1 - b2 * mOut2;
                SafeValue(ref y);
                // Shift the history after the output is computed, so the next sample sees this one
                // as its [-1] value.
                mIn2 = mIn1;
                mIn1 = x;
                mOut2 = mOut1;
                mOut1 = y;
                output[i] = y;
            }
        }
    }
}
