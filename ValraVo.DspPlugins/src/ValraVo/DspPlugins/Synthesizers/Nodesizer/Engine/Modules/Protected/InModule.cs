/*
 * Exposes two Audio outputs whose buffers are handed out directly by ProcessedLeft and
 * ProcessedRight. Process does nothing, so connected modules read whatever is written into those
 * arrays.
 */
using SoundEngine3.DspPlugins.Meta;
using SoundEngine3;
using SharpDepend;
using SharpDepend.Classes;
using SoundEngine3.Internal;
using System;

namespace ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.Modules.Protected // ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.Modules.Protected
{
  [ModuleDisplay("In")]
  internal class InModule : BaseModule
  {
    internal ModuleOutput Left;
    internal ModuleOutput Right;

    public InModule(ModuleManager manager)
      : base(manager)
    {
      // These ports are typed Audio, so their buffers follow the engine buffer size rather than
      // the waveform length.
      AddOutput(Left = new ModuleOutput("Left", IOType.Audio, this));
      AddOutput(Right = new ModuleOutput("Right", IOType.Audio, this));
    }

    public double[] ProcessedLeft
    {
      get
      {
        return Left.AudioBuffer.Buffer;
      }
    }

    public double[] ProcessedRight
    {
      get
      {
        return Right.AudioBuffer.Buffer;
      }
    }

    public override void Process()
    {
    }
  }
}
