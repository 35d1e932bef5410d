using SoundEngine3.DspPlugins.Meta;
using SoundEngine3;
using System;
using SharpDepend;
using SharpDepend.Classes;
using SoundEngine3.Internal;

namespace ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.Modules.Protected // ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.Modules.Protected
{
  /// <summary>
  /// Gives the host its final left and right audio taken from whatever feeds its inputs.
  /// </summary>
  [ModuleDisplay("Out")]
  internal class OutModule : BaseModule
  {
    double[] mDummyBuffer;
    internal ModuleInput Left;
    internal ModuleInput Right;

    public OutModule(ModuleManager manager)
      : base(manager)
    {
      // Returned for an unconnected side; it is sized once from the engine buffer size at
      // construction.
      mDummyBuffer = new double[((InternalManager)manager).SoundEngineContext.BufferSize];

      AddInput(Left = new ModuleInput("Left", IOType.Audio, this));
      AddInput(Right = new ModuleInput("Right", IOType.Audio, this));
    }

    public double[] ProcessedLeft
    {
      get
      {
        if (Left.FromOutput == null)
        {
          return mDummyBuffer;
        }
        else
        {
          return Left.FromOutput.AudioBuffer.Buffer;
        }
      }
    }

    public double[] ProcessedRight
    {
      get
      {
        if (Right.FromOutput == null)
        {
          return mDummyBuffer;
        }
        else
        {
          return Right.FromOutput.AudioBuffer.Buffer;
        }
      }
    }

    public override void Process()
    {
    }
  }
}
