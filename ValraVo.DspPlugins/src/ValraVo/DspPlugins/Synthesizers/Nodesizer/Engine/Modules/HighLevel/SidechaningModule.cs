/*
 * Multiplies the input by a gain envelope that repeats over a cycle of PPQ_To_Samples(1) times
 * PpqResolution samples of the transport. Within each cycle the gain rises linearly from 0 to 1,
 * then falls back to 0 over the last Fallback samples. Volyme then lifts the gain so it spans
 * Volyme to 1.
 */
using System;

using RaltaTo.Core;
using SoundEngine3;


namespace ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.Modules.HighLevel
{
    [ModuleDisplay("Sidechaning")]
    class SidechaningModule : BaseModule
    {
        public readonly ModuleInput Input;
        public readonly ModuleOutput Output;

        InputModuleParameter Volyme;
        InputModuleParameter Fallback;

        int mChainigPosition;

        public SidechaningModule(ModuleManager manager)
            : base(manager)
        {
            AddInput(Input = new ModuleInput("In", IOType.Audio, this));
            AddOutput(Output = new ModuleOutput("Out", IOType.Audio, this));

            Volyme = new InputModuleParameter(this, "Vol", 0, IOType.Audio)
            {
                Label = "Volyme",
                MinValue = 0,
                MaxValue = 1,
            };
            AddModuleParameter(Volyme);

            Fallback = new InputModuleParameter(this, "Fall", 500, IOType.Audio)
            {
                Label = "Volyme",
                MinValue = 0,
                MaxValue = 4000,
            };
            AddModuleParameter(Fallback);
        }

        public override void Process()
        {
            if (Input.IsConnected)
            {
                double samplesOfBeat = SoundEngineContext.PPQ_To_Samples(1);
                // The cycle position is recomputed from the transport at every block, so the
                // position advanced by reference below only steers the current block.
                mChainigPosition = (int)((SoundEngineContext.PpqPosition * samplesOfBeat) % (samplesOfBeat * SoundEngineContext.PpqResolution));

                ProcessSidechaining(Input, Output, SoundEngineContext, ref mChainigPosition);
            }
        }

        void ProcessSidechaining(ModuleInput input, ModuleOutput output, SoundEngineContext soundEngine, ref int chainingPosition)
        {
            double baseSampling = soundEngine.PPQ_To_Samples(1);

            var audioin = input.FromOutput.AudioBuffer.Buffer;
            var audioout = output.AudioBuffer.Buffer;

            // Fallback is read once per block from sample 0. A value of 0 leaves no falling part.
            int fal = (int)Fallback[0];
            int res_byte = (int)(baseSampling * soundEngine.PpqResolution);
            // The rising part of the cycle lasts IdleLen samples and the falling part fal samples.
            // Example: a cycle of 1000 with Fallback 500 gives 0.5 at position 250 while rising,
            // and (500 + 500 - 750) / 500 = 0.5 at position 750 while falling.
            int IdleLen = res_byte - fal;
            double d_attack = 1.0 / IdleLen;
            double d_fall = fal > 0 ? 1.0 / fal : 0.0;
            double lal = 1.0;
            for (int i = 0, l = soundEngine.BufferSize; i < l; i++)
            {
                if (++chainingPosition < IdleLen)
                {
                    lal = d_attack * chainingPosition;
                }
                else
                {
                    lal = d_fall * (fal + (IdleLen - chainingPosition));
                    if (chainingPosition == res_byte)
                    {
                        // At the end of the cycle the falling ramp has reached 0, and the position
                        // restarts.
                        chainingPosition = 0;
                    }
                }

                double f = Volyme[i];
                // Maps the envelope onto the range Volyme to 1. For example, Volyme 0.2 and
                // envelope 0.5 give 0.2 + 0.5 * 0.8 = 0.6.
                double r = lal * (1 - f);
                lal = f + r;
                audioout[i] = audioin[i] * lal;
            }
        }
    }
}
