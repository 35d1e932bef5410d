/*
 * Represents a module's output port, keeping the list of connected inputs, a sample buffer and a
 * MIDI message buffer. AddInput checks for null, duplicates and type compatibility, resolves
 * switchable AudioOrWaveform types on both modules, and then links the input. RemoveInput unlinks
 * the input and returns modules no longer tied to a non-switchable port to AudioOrWaveform. MIDI
 * messages are written into the sample buffer as markers at their frame and also kept in
 * MidiBuffer. Processed clears the MIDI flag and updates the display level.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System;
using SoundEngine3.Internal;
using SharpDepend.Datatypes;
using SoundEngine3.MIDI.Meta;
using SharpDepend;
using SharpDepend.Classes;
namespace ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine // ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine
{
  public class ModuleOutput : ModuleIO
  {
    #region Variables

    private List<ModuleInput> mConnectedInputs;
    /// <summary>
    /// A read-only view over mConnectedInputs, so it reflects later adds and removes without being
    /// rebuilt.
    /// </summary>
    private ReadOnlyCollection<ModuleInput> mConnectedInputsReadOnly;
    private bool mHasGotMidiMessage;

    /// <summary>
    /// Display level: for non-MIDI types it is the peak of ten sampled values; for MIDI it is 1 on
    /// note-on, falls by 0.1 per Processed call and is held at 0.2 while notes are running.
    /// </summary>
    private double mVisualForce;
    /// <summary>
    /// Note-ons minus note-offs, never left below 0.
    /// </summary>
    private int mNoteRunning;

    #endregion

    #region Variables

    public const int WAVEFORM_BUFFER_LENGTH = 1000;

    #endregion

    /// <summary>
    /// Adds a input only if it is not already connected to this input.
    /// </summary>
    /// <param name="input"></param>
    public void AddInput(ModuleInput input)
    {
      if (input == null)
      {
        throw new ArgumentNullException("input");
      }

      if (mConnectedInputs.Contains(input))
      {
        throw new Exception("Input already added to this output.");
      }
      
      if (!MatchType(input.ActualType))
      {
        throw new NotSupportedException(
          string.Format(
            "Input '{0}' of type {1} can not be connected to output '{2}' with type of {3}.", input.Name,
            input.ActualType,
            Name,
            ActualType));
      }

      // A type that does not match directly needs a switch, which PossibleToConnect must allow
      // given the port's other connections.
      if (!IsDirectMatchType(input.ActualType) && !PossibleToConnect(input))
      {
        throw new Exception("Can not switch Type when there is other input or outputs connected with another Type.");
      }

      // Example: when both ends are switchable, this output is still AudioOrWaveform and the input
      // is resolved to Waveform, both modules are switched to Waveform; when only one end is
      // switchable, that end's module takes the other end's actual type.
      if (Type == IOType.AudioOrWaveform && input.Type == IOType.AudioOrWaveform)
      {
        IOType newType = ActualType == IOType.AudioOrWaveform ? input.ActualType : ActualType;
        input.Module.ResetupSwitchableInputAndOutputs(newType);
        Module.ResetupSwitchableInputAndOutputs(newType);
      }
      else if (Type == IOType.AudioOrWaveform && input.Type != IOType.AudioOrWaveform)
      {
        Module.ResetupSwitchableInputAndOutputs(input.ActualType);
      }
      else if (Type != IOType.AudioOrWaveform && input.Type == IOType.AudioOrWaveform)
      {
        input.Module.ResetupSwitchableInputAndOutputs(ActualType);
      }

      mConnectedInputs.Add(input);
      // The event is raised before input.FromOutput is set, so handlers still see the input's
      // previous FromOutput.
      RaiseOnConnected(this, input);
      input.FromOutput = this;
    }

    /// <summary>
    /// Removes connected input.
    /// </summary>
    /// <param name="input"></param>
    public void RemoveInput(ModuleInput input)
    {
      if (input == null)
      {
        throw new ArgumentNullException("input");
      }

      if (!mConnectedInputs.Contains(input))
      {
        throw new Exception("Input do not exist in this output.");
      }

      mConnectedInputs.Remove(input);
      RaiseOnDisconnected(this, input);
      input.FromOutput = null;

      // After unlinking, each module that is no longer connected to a non-switchable port returns
      // to AudioOrWaveform, so a later connection can resolve it again.
      if (!Module.IsConnectedToNonSwitchable)
      {
        Module.ResetupSwitchableInputAndOutputs(IOType.AudioOrWaveform);
      }

      if (!input.Module.IsConnectedToNonSwitchable)
      {
        input.Module.ResetupSwitchableInputAndOutputs(IOType.AudioOrWaveform);
      }
    }

    public ReadOnlyCollection<ModuleInput> ConnectedInputs
    {
      get
      {
        return mConnectedInputsReadOnly;
      }
    }

    public void DisconnectAllInputs()
    {
      for (var i = mConnectedInputs.Count - 1; i >= 0; i--)
      {
        mConnectedInputs[i].FromOutput = null;
      }
    }
    
    public override double VisualForce
    {
      get
      {
        return mVisualForce;
      }
    }

    public WaveFormBuffer AudioBuffer { get; private set; }

    public FastStructList<MidiMessage> MidiBuffer { get; private set; }

    public bool HasGotMidiMessage()
    {
      return mHasGotMidiMessage;
    }

    internal void Processed()
    {
      mHasGotMidiMessage = false;
      if (mVisualForce >= 0)
      {
        mVisualForce -= 1d / 10d;
        if (mVisualForce < 0)
        {
          mVisualForce = 0;
        }
      }

      if (ActualType != IOType.Midi)
      {
        mVisualForce = 0d;

        // Samples ten evenly spaced points: for a 512-sample buffer the step is 51.2, and indices
        // 0, 51, 102 and so on up to 460 are read.
        double averigeLength = AudioBuffer.Buffer.Length / 10d;
        for (int i = 0; i < 10; i++)
        {
          double value = Math.Abs(AudioBuffer.Buffer[(int)(i * averigeLength)]);
          mVisualForce = Math.Max(mVisualForce, value);
        }
      }
      else
      {
        if (mNoteRunning > 0 && mVisualForce < 0.2)
        {
          mVisualForce = 0.2;
        }
      }
    }

    public void AddMidiMessage(FastStructList<MidiMessage> messages)
    {
      for (int i = 0; i < messages.Count; i++)
      {
        AddMidiMessage(messages.mInternalList[i]);
      }
    }

    public void AddMidiMessage(MidiMessage message)
    {
      // This is set before the type check, so a call that throws still marks the flag.
      mHasGotMidiMessage = true;

      if (Type != IOType.Midi)
      {
        throw new InvalidOperationException("AddMidiMessage method can only be called if type is set to Midi in constructor.");
      }

      // DeltaFrame is the slot index; a negative value, or one beyond the buffer length, makes
      // SetBuffer throw IndexOutOfRangeException.
      int index = (int)message.DeltaFrame;
      if (message.MidiData.Status == SoundEngine3.MIDI.Meta.MidiStatus.NoteOn)
      {
        mVisualForce = 1f;

        mNoteRunning += 1;

        SetBuffer(AudioBuffer.Buffer, index, 1d);
        MidiBuffer.Add(message);
      }
      else if (message.MidiData.Status == SoundEngine3.MIDI.Meta.MidiStatus.NoteOff)
      {
        mNoteRunning--;
        if (mNoteRunning < 0)
        {
          // An unmatched note-off resets the count to 0 and drops the message, so nothing is
          // written to either buffer.
          Log.Assert(mNoteRunning >= 0, "Unexpected midi state in ModuleOutput");
          mNoteRunning = 0;
          return;
        }

        SetBuffer(AudioBuffer.Buffer, index, NOTE_OFF);
        MidiBuffer.Add(message);
      }
      else
      {
        // Writing 0 into a free slot leaves the sample buffer as it was, so in that case other
        // messages only reach MidiBuffer.
        SetBuffer(AudioBuffer.Buffer, index, 0d);
        MidiBuffer.Add(message);
      }
    }

    private static void SetBuffer(double[] buffer, int index, double value)
    {
      // Stores the value in the first zero slot at or after index, so several events in one frame
      // keep separate slots; for example, [0,1,0,0] with index 1 writes to slot 2.
      while (true)
      {
        // Past the last slot, the values at the end are shifted backwards, in their order, to make
        // room at the end instead of growing the buffer.
        if (index == buffer.Length)
        {
          // Example: [0,0,5,7] receiving 9 past the end becomes [0,5,7,9]; with no zero slot, as
          // in [1,2,3,4], the first value is dropped and the result is [2,3,4,9].
          double prevValue = value;
          for (int i = buffer.Length - 1; i >= 0; i--)
          {
            if (buffer[i] != 0)
            {
              double temp = buffer[i];
              buffer[i] = prevValue;
              prevValue = temp;
              continue;
            }
            else
            {
              buffer[i] = prevValue;
              break;
            }
          }
          return;
        }
        if (buffer[index] != 0)
        {
          index++;
          continue;
        }
        buffer[index] = value;
        break;
      }
    }

    public bool ReadyBuffer
    {
      get
      {
        return Module.Processed;
      }
    }

    public override bool IsCircularConnected
    {
      get
      {
        return FindModuleViaOutputs(Module, Module);
      }
    }

    public override bool IsConnected
    {
      get
      {
        return ConnectedInputs.Count > 0;
      }
    }

    public ModuleOutput(string name, IOType type, BaseModule module)
      : this(name, name, type, module)
    {
    }

    public ModuleOutput(string shortName, string name, IOType type, BaseModule module)
      : base(shortName, name, type, module)
    {
      mConnectedInputs = new List<ModuleInput>();
      mConnectedInputsReadOnly = new ReadOnlyCollection<ModuleInput>(mConnectedInputs);

      AudioBuffer = new WaveFormBuffer();
      MidiBuffer = new FastStructList<MidiMessage>();
      
      // For AudioOrWaveform, SetupAudioBuffer has no case, so the buffer stays as WaveFormBuffer's
      // constructor left it until the type is resolved.
      SetupAudioBuffer(this, AudioBuffer);
    }

    /// <summary>
    /// Checks if adding input would result in circular connection and the output is returned to it's existing state.
    /// </summary>
    /// <param name="ifConnectedWith">Input to check with.</param>
    /// <returns></returns>
    public bool CheckCircularConnection(ModuleInput ifConnectedWith)
    {
      // The trial connection runs with callbacks disabled; the finally block re-enables them even
      // when AddInput throws, for example on a type mismatch, and that exception reaches the
      // caller.
      SetDisabledCallbacks(true);
      ModuleOutput previous = ifConnectedWith.FromOutput;

      try
      {
        AddInput(ifConnectedWith);
        bool ret = IsCircularConnected;
        RemoveInput(ifConnectedWith);
        if (previous != null)
          previous.AddInput(ifConnectedWith);

        return ret;
      }
      finally
      {
        SetDisabledCallbacks(false);
      }
    }

    internal override void ResetupSwitchable(IOType type)
    {
      base.ResetupSwitchable(type);

      SetupAudioBuffer(this, AudioBuffer);
    }

    internal static void SetupAudioBuffer(ModuleIO moduleIO, WaveFormBuffer audioBuffer)
    {
      // Audio and Midi take the engine buffer size and Waveform takes the fixed length; any other
      // type leaves the buffer unchanged.
      switch (moduleIO.ActualType)
      {
        case IOType.Audio:
        case IOType.Midi:
          audioBuffer.Setup(((InternalManager)moduleIO.Module).SoundEngineContext.BufferSize);
          break;

        case IOType.Waveform:
          audioBuffer.Setup(WAVEFORM_BUFFER_LENGTH);
          break;
      }
    }

    internal static int GetBufferLength(ModuleIO moduleIO)
    {
      // Unlike SetupAudioBuffer, an unresolved AudioOrWaveform port reports the engine buffer size
      // here; any other type throws.
      switch (moduleIO.ActualType)
      {
        case IOType.Audio:
        case IOType.Midi:
        case IOType.AudioOrWaveform:
          return ((InternalManager)moduleIO.Module).SoundEngineContext.BufferSize;

        case IOType.Waveform:
          return WAVEFORM_BUFFER_LENGTH;

        default:
          throw new Exception("");
      }
    }

    public override string ToString()
    {
      return base.ToString() + " - Output: " + Name;
    }

    public void SetBufferSize(int bufferSize)
    {
      // The length comes from the port's type and the engine context through SetupAudioBuffer, not
      // from bufferSize.
      SetupAudioBuffer(this, AudioBuffer);
    }
  }
}
