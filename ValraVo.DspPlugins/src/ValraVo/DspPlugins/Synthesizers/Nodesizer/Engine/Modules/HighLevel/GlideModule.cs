/*
 * Smooths a connected audio control signal by moving a running value toward each input sample in
 * steps, without stepping past the target. The step size is Speed times 1.015 raised to the
 * current value, so the slide is faster at higher values. The running value carries over between
 * blocks.
 */
using System;
using RaltaTo.Core;
using ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine;
using ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.Modules;

namespace ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.Modules.HighLevel
{

    [ModuleDisplay("Glide")]
    public class GlideModule : BaseModule
    {
        /// <summary>
        /// Last output value, kept between Process calls as the starting point of the next block.
        /// </summary>
        private double mCurrentValue;
        private double mSpeed;
        public double Speed { get; set; }

        public readonly ModuleInput Input;
        public readonly ModuleOutput Output;

        public readonly InputModuleParameter ParameterSpeed;

        public GlideModule(ModuleManager manager)
            : base(manager)
        {
            AddInput(Input = new ModuleInput("In", "Input", IOType.Audio, this));
            AddOutput(Output = new ModuleOutput("Out", "Output", IOType.Audio, this));

            ParameterSpeed = new InputModuleParameter(this, "Gld", 0.1, IOType.Audio)
            {
                Label = "Speed",
                MinValue = 0.001,
                MaxValue = 1,
            };
            ParameterSpeed.DirectGet += () => mSpeed;
            // The raw value is stored for DirectGet, and the step scale Speed is derived as value
            // * 0.09. For example, 0.2 gives 0.018.
            ParameterSpeed.DirectSet += (value) =>
            {
                this.mSpeed = value;
                this.Speed = value * 0.9 * 0.1;
            };
            ParameterSpeed.RawValue = 0.2;
            AddModuleParameter(ParameterSpeed);
        }

        public override void Process()
        {
            if (Input.IsConnected)
            {
                var audioIn = Input.FromOutput.AudioBuffer.Buffer;
                var audioOut = Output.AudioBuffer.Buffer;

                int n = Input.FromOutput.AudioBuffer.Buffer.Length;
                double y = mCurrentValue;
                for (int i = 0; i < n; i++)
                {
                    double tar = audioIn[i];
                    double baze = 1.015;
                    if (y > tar)
                    {
                        // Example: Speed 0.018, y 0 and target 1 give a step of 0.018, so y
                        // becomes 0.018. The clamp below stops y at the target instead of
                        // overshooting.
                        double ss = Math.Pow(baze, y) * Speed;
                        y -= ss;

                        if (y < tar)
                        {
                            y = tar;
                        }
                    }
                    else if (y < tar)
                    {
                        double ss = Math.Pow(baze, y) * Speed;
                        y += ss;

                        if (y > tar)
                        {
                            y = tar;
                        }
                    }

                    audioOut[i] = y;
                }
                mCurrentValue = y;
            }
        }
    }
}
