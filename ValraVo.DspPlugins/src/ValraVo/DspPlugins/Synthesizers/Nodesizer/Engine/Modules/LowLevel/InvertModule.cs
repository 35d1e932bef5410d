/*
 * Negates every sample of input A into Out; with A unconnected, Out is not written and keeps its
 * last contents.
 */
using SoundEngine3.DspPlugins.Meta;
using SharpDepend;
using SharpDepend.Classes;
using SoundEngine3.Internal;

namespace ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.Modules.LowLevel // ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.Modules.LowLevel
{
  [ModuleDisplay("Inv")]
  public class InvertModule : BaseModule
  {
    public readonly ModuleInput A;
    public readonly ModuleOutput Out;

    public InvertModule(ModuleManager manager) : base(manager)
    {
      AddInput(A = new ModuleInput("A", IOType.AudioOrWaveform, this));
      AddOutput(Out = new ModuleOutput("Out", IOType.AudioOrWaveform, this));
    }

    public override void Process()
    {
      if (A.IsConnected)
      {
        for (int i = 0; i < Out.AudioBuffer.Length; i++)
        {
          // Example: a source sample of 0.25 becomes -0.25; the loop uses Out's length, so the
          // source buffer must be at least as long.
          Out.AudioBuffer[i] = -A.FromOutput.AudioBuffer[i];
        }
      }
    }
  }
}
