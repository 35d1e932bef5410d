/*
 * Sums up to four inputs sample by sample into Out. An unconnected input reads a zero array shared
 * by all instances. With nothing connected, the output is cleared once and then left alone.
 */
using System;
using SoundEngine3.DspPlugins.Meta;
using SharpDepend;
using SharpDepend.Classes;
using SoundEngine3;
using SoundEngine3.Internal;

namespace ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.Modules.LowLevel // ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.Modules.LowLevel
{
  [ModuleDisplay("Add 4")]
  internal class Add4Module : BaseModule
  {
    /// <summary>
    /// This array is never written, so it stays zero; ChangeBufferSize must have sized it to at
    /// least the output length before Process runs with any input unconnected.
    /// </summary>
    static double[] mDummy;

    public readonly ModuleInput A;
    public readonly ModuleInput B;
    public readonly ModuleInput C;
    public readonly ModuleInput D;
    public readonly ModuleOutput Out;

    public Add4Module(ModuleManager manager) : base(manager)
    {
      AddInput(A = new ModuleInput("A", IOType.AudioOrWaveform, this));
      AddInput(B = new ModuleInput("B", IOType.AudioOrWaveform, this));
      AddInput(C = new ModuleInput("C", IOType.AudioOrWaveform, this));
      AddInput(D = new ModuleInput("D", IOType.AudioOrWaveform, this));

      AddOutput(Out = new ModuleOutput("Out", IOType.AudioOrWaveform, this));
    }

    public override void ChangeBufferSize(int bufferSize)
    {
      if(mDummy == null || mDummy.Length != bufferSize)
      {
        mDummy = new double[bufferSize];
      }
    }

    /// <summary>
    /// Records whether the output was already cleared, so an idle module zeroes its buffer once
    /// instead of on every call.
    /// </summary>
    bool hasClearedLast = false;
    public override void Process()
    {
      if (A.IsConnected || B.IsConnected || C.IsConnected || D.IsConnected)
      {
        double[] a = A.IsConnected ? A.FromOutput.AudioBuffer.Buffer : mDummy;
        double[] b = B.IsConnected ? B.FromOutput.AudioBuffer.Buffer : mDummy;
        double[] c = C.IsConnected ? C.FromOutput.AudioBuffer.Buffer : mDummy;
        double[] d = D.IsConnected ? D.FromOutput.AudioBuffer.Buffer : mDummy;

        double[] output = Out.AudioBuffer.Buffer;
        for (int i = 0; i < Out.AudioBuffer.Length; i++)
        {
          // Example: A at 0.2 and C at 0.3, with B and D unconnected, give 0.5.
          output[i] = a[i] + b[i] + c[i] + d[i];
        }
        hasClearedLast = false;
      }
      else
      {
        if (!hasClearedLast)
        {
          hasClearedLast = true;
          SoundLib.ClearAudio(Out.AudioBuffer.Buffer, 0, Out.AudioBuffer.Length);
        }
      }
    }
  }
}
