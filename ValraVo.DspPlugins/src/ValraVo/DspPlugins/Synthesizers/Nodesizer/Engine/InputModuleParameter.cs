/*
 * Lets a module parameter take its value either directly or from a connected output. A private
 * array holds one copy of the direct value per sample, and Values returns the connected output's
 * live buffer instead whenever the internal input is connected. Process pushes a change in the
 * first sample back through RaiseDirectSet. The nested input type resizes the array whenever its
 * switchable type is resolved again.
 */
using SoundEngine3.DspPlugins.Meta;
using ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine;
using System;
using SoundEngine3;
using SoundEngine3.Internal;
using SharpDepend;
using SharpDepend.Classes;

namespace ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine // ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine
{
  public class InputModuleParameter : ModuleParameter
  {
    public class Input_ModuleInput : ModuleInput
    {
      internal readonly InputModuleParameter Owner;

      public Input_ModuleInput(string name, IOType type, BaseModule module, InputModuleParameter owner)
        : base(name, type, module)
      {
        Owner = owner;
      }
      public Input_ModuleInput(string shortName, string name, IOType type, BaseModule module, InputModuleParameter owner)
        : base(shortName, name, type, module)
      {
        Owner = owner;
      }

      internal override void ResetupSwitchable(IOType type)
      {
        base.ResetupSwitchable(type);

        Owner.SetupAudioBuffer();
      }
    }

    SoundEngineContext mContext;

    double[] mValues;
    public double FirstValue
    {
      get
      {
        return Values[0];
      }
    }
    public double[] Values
    {
      get
      {
        // When connected, writes through the indexer land in the source output's buffer, not in
        // mValues.
        if (InternalInputModule.IsConnected)
        {
          return InternalInputModule.FromOutput.AudioBuffer.Buffer;
        }
        else
        {
          return mValues;
        }
      }
    }

    public ModuleInput InternalInputModule { get; private set; }

    public InputModuleParameter(BaseModule module, string inputName, double initValue, IOType type)
      : this(module, inputName, initValue, type, InputModuleType.InputBufferAndDirect)
    {
    }

    public InputModuleParameter(BaseModule module, string inputName, double initValue, IOType type, InputModuleType imtype)
      : base(module)
    {
      // Runs before InternalInputModule exists, so OnBufferSizeChanged takes the engine buffer
      // size as given; mValues must exist before the DirectSet below fills it.
      OnBufferSizeChanged(((InternalManager)module.Manager.DspOwner).SoundEngineContext.BufferSize);
      
      InternalInputModule = new Input_ModuleInput(inputName, type, module, this);

      DirectGet += () => mValues[0];
      DirectSet += (value) => PeformanceHelper.MemSet(mValues, 0, mValues.Length, value);

      RaiseDirectSet(initValue);
    }

    double mLastFirstValue;
    internal void Process()
    {
      // Comparing against the last seen first sample raises DirectSet only on a change: a
      // connected source going from 0.5 to 0.7 raises once with 0.7, then stays quiet while it
      // holds 0.7.
      if (mLastFirstValue != FirstValue)
      {
        RaiseDirectSet(FirstValue);
      }

      mLastFirstValue = FirstValue;
    }

    private void SetupAudioBuffer()
    {
      int bufferSize = ModuleOutput.GetBufferLength(InternalInputModule);
      OnBufferSizeChanged(bufferSize);
    }

    public double this[int index]
    {
      get
      {
        return Values[index];
      }
      set
      {
        Values[index] = value;
      }
    }

    internal void OnBufferSizeChanged(int bufferSize)
    {
      int length = InternalInputModule == null ? bufferSize : ModuleOutput.GetBufferLength(InternalInputModule);
      
      if(length == 0)
      {
        Log.Assert(bufferSize > 0, "Buffer size can not be 0 or negative. Buffer size will be 1.");
        length = 1;
      }

      // On resize the old first value is copied into every new slot, so going from 256 to 512
      // samples keeps the parameter's value instead of resetting it to 0.
      if(mValues == null || length != mValues.Length)
      {
        double oldValue = mValues == null || mValues.Length == 0 ? 0 : mValues[0];

        mValues = new double[length];
        PeformanceHelper.MemSet(mValues, 0, mValues.Length, oldValue);
      }
    }
  }
}
