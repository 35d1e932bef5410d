/*
 * Audio module with one audio input, one audio output and a "Delay" parameter ranging 1 to 44100
 * with default 100. Each Process call copies the connected input's audio buffer sample by sample
 * into its output buffer, and leaves the output buffer as it was when nothing is connected.
 */
using ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine;
namespace DefaultDspPlugins.Common.Modulizer.Engine.Modules.LowLevel
{
    [ModuleDisplay("Delay")]
    class DelayModule : BaseModule
    {
        public readonly ModuleInput In;
        public readonly ModuleOutput Out;

        public InputModuleParameter Delay { get; private set; }

        public DelayModule(ModuleManager manager)
            : base(manager)
        {
            AddInput(In = new ModuleInput("In", IOType.Audio, this));
            AddOutput(Out = new ModuleOutput("Out", IOType.Audio, this));


            Delay = new InputModuleParameter(this, "Delay", 100, IOType.Audio) {
                Label = "Delay ms",
                MinValue = 1,
                MaxValue = 44100,
            };
            AddModuleParameter(Delay);

        }

        public override void Process()
        {
            if (In.IsConnected)
            {
                // The loop runs over the output buffer's length, so the upstream buffer must be at
                // least that long.
                for (int i = 0; i < Out.AudioBuffer.Length; i++)
                {
                    Out.AudioBuffer[i] = In.FromOutput.AudioBuffer[i];
                }
            }
        }
    }
}
