/*
 * Takes the remainder of A divided by B per sample and passes it through SafeValue. A single
 * connected input is copied unchanged, and with none connected Out keeps its last contents.
 */
using SoundEngine3.DspPlugins.Meta;
using SharpDepend;
using SharpDepend.Classes;
using SoundEngine3.Internal;
using System.Diagnostics;

namespace ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.Modules.LowLevel // ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.Modules.LowLevel
{
  [ModuleDisplay("Mod")]
  internal class ModulusModule : BaseModule
  {
    public readonly ModuleInput A;
    public readonly ModuleInput B;
    public readonly ModuleOutput Out;

    public ModulusModule(ModuleManager manager)
      : base(manager)
    {
      AddInput(A = new ModuleInput("A", IOType.AudioOrWaveform, this));
      AddInput(B = new ModuleInput("B", IOType.AudioOrWaveform, this));

      AddOutput(Out = new ModuleOutput("Out", IOType.AudioOrWaveform, this));
    }

    public override void Process()
    {
      if (A.IsConnected && B.IsConnected)
      {
        // Slow
        for (int i = 0; i < Out.AudioBuffer.Length; i++)
        {
          // The C# remainder keeps the sign of A: 5.5 % 2 is 1.5, -7 % 3 is -1, and any value % 0
          // is NaN before SafeValue sees it.
          double temp = A.FromOutput.AudioBuffer[i] % B.FromOutput.AudioBuffer[i];
          SafeValue(ref temp);
          Out.AudioBuffer[i] = temp;
        }
      }
      else if (A.IsConnected)
      {
        // Fast
        for (int i = 0; i < Out.AudioBuffer.Length; i++)
        {
          Out.AudioBuffer[i] = A.FromOutput.AudioBuffer[i];
        }
      }
      else if (B.IsConnected)
      {
        // Fast
        for (int i = 0; i < Out.AudioBuffer.Length; i++)
        {
          // With only B connected, B is copied as it is.
          Out.AudioBuffer[i] = B.FromOutput.AudioBuffer[i];
        }
      }
    }
  }
}
