/*
 * Copies the connected audio input unchanged to each of its two outputs that is connected.
 * Unconnected outputs, and both outputs when the input is unconnected, are left as they were.
 */
using System;
using RaltaTo.Core;

namespace ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.Modules.HighLevel
{
    [ModuleDisplay("Split")]
    public class Splitter2Module : BaseModule
    {
        public readonly ModuleInput Input;
        public readonly ModuleOutput Out1;
        public readonly ModuleOutput Out2;

        public Splitter2Module(ModuleManager manager)
            : base(manager)
        {
            AddInput(Input = new ModuleInput("In", IOType.Audio, this));
            AddOutput(Out1 = new ModuleOutput("Out1", IOType.Audio, this));
            AddOutput(Out2 = new ModuleOutput("Out2", IOType.Audio, this));
        }

        public override void Process()
        {
            if (Input.IsConnected)
            {
                if (Out1.IsConnected)
                {
                    // The copy length is the output buffer's length, so Array.Copy needs the input
                    // buffer to be at least that long.
                    Array.Copy(Input.FromOutput.AudioBuffer.Buffer, Out1.AudioBuffer.Buffer, Out1.AudioBuffer.Length);
                }
                if (Out2.IsConnected)
                {
                    Array.Copy(Input.FromOutput.AudioBuffer.Buffer, Out2.AudioBuffer.Buffer, Out2.AudioBuffer.Length);
                }
            }
        }
    }
}
