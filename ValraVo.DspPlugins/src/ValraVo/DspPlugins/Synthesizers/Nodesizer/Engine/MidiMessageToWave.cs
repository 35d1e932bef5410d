using System.Collections.Generic;
using SharpDepend.Datatypes;
using SoundEngine3;
using SoundEngine3.MIDI.Meta;

namespace ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine
{
    /// <summary>
    /// Turns the MIDI of one buffer into the notes that sound in it, with the frames where each
    /// begins and ends. Held notes are kept from buffer to buffer: call ProcessBegin with the
    /// buffer's messages, read the notes, then ProcessEnd.
    /// </summary>
    public class MidiMessageToWave
    {
        public enum NoteState
        {
            /// <summary> Pressed in this buffer and held past its end. </summary>
            Start,
            /// <summary> Pressed before this buffer and released in it. </summary>
            Stop,
            /// <summary> Pressed and released in this buffer. </summary>
            Middle,
            /// <summary> Held through the whole buffer. </summary>
            Running,
        }

        public struct Note
        {
            public NoteState State;
            public int NoteKey;
            public double Velocity;
            public double DeltaFrameOn;
            public double DeltaFrameOff;
        }

        SoundEngineContext mContext;
        List<Note> mNotes = new List<Note>();

        public MidiMessageToWave(SoundEngineContext context)
        {
            mContext = context;
        }

        public int Count
        {
            get { return mNotes.Count; }
        }

        public Note this[int index]
        {
            get { return mNotes[index]; }
        }

        public void ProcessBegin(FastStructList<MidiMessage> messages)
        {
            int last = mContext.BufferSize - 1;
            for (int i = 0; i < messages.Count; i++)
            {
                MidiMessage message = messages[i];
                int key = message.MidiData.Parameter1;
                if (message.MidiData.Status == MidiStatus.NoteOn)
                {
                    Note note;
                    note.State = NoteState.Start;
                    note.NoteKey = key;
                    note.Velocity = message.MidiData.Parameter2;
                    note.DeltaFrameOn = message.DeltaFrame;
                    note.DeltaFrameOff = last;
                    mNotes.Add(note);
                }
                else if (message.MidiData.Status == MidiStatus.NoteOff)
                {
                    // The oldest sounding note of the key is the one released.
                    for (int n = 0; n < mNotes.Count; n++)
                    {
                        Note note = mNotes[n];
                        if (note.NoteKey == key && (note.State == NoteState.Start || note.State == NoteState.Running))
                        {
                            note.State = note.State == NoteState.Start ? NoteState.Middle : NoteState.Stop;
                            note.DeltaFrameOff = message.DeltaFrame;
                            mNotes[n] = note;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Drops the released notes; the notes still held sound through the next buffer.
        /// </summary>
        public void ProcessEnd()
        {
            int last = mContext.BufferSize - 1;
            for (int n = mNotes.Count - 1; n >= 0; n--)
            {
                Note note = mNotes[n];
                if (note.State == NoteState.Stop || note.State == NoteState.Middle)
                {
                    mNotes.RemoveAt(n);
                }
                else
                {
                    note.State = NoteState.Running;
                    note.DeltaFrameOn = 0;
                    note.DeltaFrameOff = last;
                    mNotes[n] = note;
                }
            }
        }
    }
}
