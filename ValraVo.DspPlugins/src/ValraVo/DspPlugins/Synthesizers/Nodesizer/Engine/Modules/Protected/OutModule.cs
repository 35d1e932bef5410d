/*
 * Gathers the left and right audio inputs. ProcessedLeft and ProcessedRight return the connected
 * source output's buffer, or a zero buffer when a side is unconnected. Process does nothing, since
 * the data is read straight from the sources.
 */
using SoundEngine3.DspPlugins.Meta;
using SoundEngine3;
using System;
using SharpDepend;
using SharpDepend.Classes;
using SoundEngine3.Internal;

namespace ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.Modules.Protected // ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.Modules.Protected
{
  [ModuleDisplay("Out")]
  internal class OutModule : BaseModule
  {
    double[] mDummyBuffer;
    InternalManager mManager;
    internal ModuleInput Left;
    internal ModuleInput Right;

    public OutModule(ModuleManager manager)
      : base(manager)
    {
      // Returned for an unconnected side; it follows the engine buffer size and is resized
      // when that size changes.
      mManager = (InternalManager)manager;
      mDummyBuffer = new double[mManager.SoundEngineContext.BufferSize];

      AddInput(Left = new ModuleInput("Left", IOType.Audio, this));
      AddInput(Right = new ModuleInput("Right", IOType.Audio, this));
    }

    public double[] ProcessedLeft
    {
      get
      {
        if (Left.FromOutput == null)
        {
          return GetDummyBuffer();
        }
        else
        {
          // Returns the source's own array, so a caller writing into it changes that output's
          // buffer.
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
          return GetDummyBuffer();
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

    /// <summary>
    /// Reallocates only when the engine buffer size has changed, for example from 256 to 512; the
    /// new array is zero, and both sides share this one array.
    /// </summary>
    private double[] GetDummyBuffer()
    {
      int size = mManager.SoundEngineContext.BufferSize;
      if (mDummyBuffer.Length != size)
      {
        mDummyBuffer = new double[size];
      }
      return mDummyBuffer;
    }
  }
}
