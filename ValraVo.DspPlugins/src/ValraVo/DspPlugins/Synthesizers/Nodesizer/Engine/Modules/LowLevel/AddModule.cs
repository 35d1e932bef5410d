/*
 * Adds inputs A and B per sample into Out. With one input connected it copies that input, and with
 * none it writes nothing, so Out keeps its last contents.
 */
using System;
using SoundEngine3.DspPlugins.Meta;
using SharpDepend;
using SharpDepend.Classes;
using SoundEngine3;
using SoundEngine3.Internal;

namespace ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.Modules.LowLevel // ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.Modules.LowLevel
{
  [ModuleDisplay("Add 2")]
  internal class AddModule : BaseModule
  {
    public readonly ModuleInput InA;
    public readonly ModuleInput InB;
    public readonly ModuleOutput Out;

    public AddModule(ModuleManager manager) : base(manager)
    {
      AddInput(InA = new ModuleInput("A", IOType.AudioOrWaveform, this));
      AddInput(InB = new ModuleInput("B", IOType.AudioOrWaveform, this));

      AddOutput(Out = new ModuleOutput("Out", IOType.AudioOrWaveform, this));
    }

    public override void Process()
    {
      if (InA.IsConnected && InB.IsConnected)
      {
        // The output length bounds the loop, so each source buffer must be at least that long.
        int bufferLength = Out.AudioBuffer.Length;
        double[] a = InA.FromOutput.AudioBuffer.Buffer;
        double[] b = InB.FromOutput.AudioBuffer.Buffer;
        double[] output = Out.AudioBuffer.Buffer;
        for (int i = 0; i < bufferLength; i++)
        {
          output[i] = a[i] + b[i];
        }
      }
      else if (InA.IsConnected)
      {
        // A single connected input passes through unchanged, as if the other input were zero.
        for (int i = 0; i < Out.AudioBuffer.Length; i++)
        {
          Out.AudioBuffer[i] = InA.FromOutput.AudioBuffer[i];
        }
      }
      else if (InB.IsConnected)
      {
        for (int i = 0; i < Out.AudioBuffer.Length; i++)
        {
          Out.AudioBuffer[i] = InB.FromOutput.AudioBuffer[i];
        }
      }
    }
  }
}
