/*
 * Queues MIDI messages received through OnProcessEvents. On each Process call it forwards them in
 * arrival order to MidiOut, counts pressed notes and empties the queue.
 */
using System.Collections.Generic;
using System.Threading;
using SharpDepend;
using SharpDepend.Classes;
using SoundEngine3;
using SoundEngine3.Internal;
using SoundEngine3.MIDI.Meta;

namespace ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.Modules.Protected // ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.Modules.Protected
{
  [ModuleDisplay("Midi In")]
  public class MidiInModule : BaseModule
  {
    ManualResetEvent mManual = new ManualResetEvent(false);

    private List<MidiMessage> mMidiMessages;
    int mPressedNotes;

    public readonly ModuleOutput MidiOut;

    public MidiInModule(ModuleManager manager)
      : base(manager)
    {
      mMidiMessages = new List<MidiMessage>();

      AddOutput(MidiOut = new ModuleOutput("Midi out", IOType.Midi, this));

      mMidiMessages = new List<MidiMessage>();
    }

    public override void Process()
    {
      if (mMidiMessages.Count > 0)
      {
        for (int i = 0; i < mMidiMessages.Count; i++)
        {
          MidiMessage midi = mMidiMessages[i];
          MidiOut.AddMidiMessage(midi);
          if (midi.MidiData.Status == SoundEngine3.MIDI.Meta.MidiStatus.NoteOn)
          {
            mPressedNotes++;
          }
          else if (midi.MidiData.Status == SoundEngine3.MIDI.Meta.MidiStatus.NoteOff)
          {
            // No floor is applied here, so a note-off without a matching note-on takes the count
            // below 0.
            mPressedNotes--;
          }
        }
      }

      // Cleared on every call, so a message is not forwarded again on the next call.
      mMidiMessages.Clear();
    }

    protected override void OnProcessEvents(List<MidiMessage> midiMessages)
    {
      // Appends rather than replaces, so events from several calls before one Process are all
      // kept.
      mMidiMessages.AddRange(midiMessages);
    }
  }
}
