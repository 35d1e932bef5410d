/*
 * Maps each sample of the Exp input through Exponential and subtracts 1. When the input is
 * unconnected, Out is not written.
 */
using System;
using SoundEngine3.DspPlugins.Meta;
using SharpDepend;
using SharpDepend.Classes;
using SoundEngine3;
using SoundEngine3.Internal;

namespace ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.Modules.LowLevel // ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.Modules.LowLevel
{
  [ModuleDisplay("Exp")]
  public class ExpModule : BaseModule
  {
    public readonly ModuleInput Exp;
    public readonly ModuleOutput Out;

    public ExpModule(ModuleManager manager)
      : base(manager)
    {
      AddInput(Exp = new ModuleInput("Exp", IOType.AudioOrWaveform, this));

      AddOutput(Out = new ModuleOutput("Out", IOType.AudioOrWaveform, this));
    }

    public override void Process()
    {
      if (Exp.IsConnected)
      {
        for (int i = 0; i < Out.AudioBuffer.Length; i++)
        {
          Out.AudioBuffer[i] = Exponential(Exp.FromOutput.AudioBuffer[i]) - 1d;
        }
      }
    }

    public static double Exponential(double val)
    {
      // Computes a linear function of val, truncates it to a long and shifts it into the upper 32
      // bits of a double's bit pattern, leaving the lower 32 bits zero; val is not range-checked.
      return BitConverter.Int64BitsToDouble((((long)(1512775 * val + 1072632447)) << 32));
    }
  }
}
