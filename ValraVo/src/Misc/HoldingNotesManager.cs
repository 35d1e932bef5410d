/*
 * Keeps per-key hold counts for the 128 MIDI note numbers, fed by playback messages filtered to
 * the selected pattern and track or by user presses tracked per id. ProcessMessages,
 * AddPressedNote and RemovePressedNote update PressedNotes and PressCount and raise
 * OnMidiKeyboardNotePressed. UserPressedNote and UserTryUnpressedNote map a user id to the note it
 * holds, go through the same add and remove path, and also raise OnUserMidiKeyboardNotePressed.
 * ClearPressedNotes resets the counts but leaves the user id slots untouched.
 */
using SoundEngine3.MIDI;
using SoundEngine3.MIDI.Meta;
using SoundEngine3.SequenceContent;
using System.Collections.Generic;
using SharpDepend.Classes;
namespace ValraVo.Misc
{
    class HoldingNotesManager
    {
        public event MidiNoteEvent OnMidiKeyboardNotePressed;

        public event MidiNoteEvent OnUserMidiKeyboardNotePressed;

        /// <summary>
        /// Indexed by note number; each byte counts the presses of that note still outstanding.
        /// </summary>
        public readonly byte[] PressedNotes;

        /// <summary>
        /// Indexed by user id (0 to 127); holds the note that id is pressing, or 255 when it holds
        /// none.
        /// </summary>
        public readonly byte[] UserPressedNotes;

        private int mPressCount;

        public int PressCount { get { return mPressCount; } }
        
        public HoldingNotesManager()
        {
            PressedNotes = new byte[128];
            UserPressedNotes = new byte[128];

            // Start with every id free, since 255 is the marker the user methods test for.
            PeformanceHelper.MemSet(UserPressedNotes, 0, UserPressedNotes.Length, 255);
        }

        public void ProcessMessages(List<MidiMessage> midiMessages, Pattern selectedPattern, Track selectedTrack)
        {
            for (int i = 0; i < midiMessages.Count; i++)
            {
                MidiMessage message = midiMessages[i];
                byte note = message.MidiData.Parameter1;

                bool allowedToProcess = false;
                // A message counts only if it comes from the selected pattern, targets the
                // selected track's synthesizer, and some sequence of that pattern references that
                // synthesizer; otherwise allowedToProcess stays false.
                if (selectedPattern != null && message.FromPattern == selectedPattern)
                {
                    if (selectedTrack == null || selectedTrack.DspSynthesizer != message.SendToTrack)
                    {
                        continue;// Not a selected pattern or a selected track, next message
                    }

                    // In any case we have to make sure our selected track is inside the currently selected pattern!

                    if (selectedPattern.Sequences != null)
                    {
                        foreach (Sequence sequence in selectedPattern.Sequences)
                        {
                            if (sequence.ReferencedToTrack.DspSynthesizer == message.SendToTrack)
                            {
                                allowedToProcess = true;
                                break;
                            }
                        }
                    }
                }

                if (allowedToProcess)
                {
                    // Musician controls
                    if (message.MidiData.Status == MidiStatus.NoteOn)
                    {
                        AddPressedNote(note);
                    }
                    else if (message.MidiData.Status == MidiStatus.NoteOff)
                    {
                        RemovePressedNote(note);
                    }
                }
            }
        }

        public void ClearPressedNotes()
        {
            System.Array.Clear(PressedNotes, 0, PressedNotes.Length);
            mPressCount = 0;
        }

        public void AddPressedNote(byte note)
        {
            PressedNotes[note]++;
            mPressCount++;

            if (OnMidiKeyboardNotePressed != null)
            {
                // Velocity is always reported as 127, whatever the source message carried.
                OnMidiKeyboardNotePressed(note, 127, MidiStatus.NoteOn, 1);
            }
        }

        public void RemovePressedNote(byte note)
        {
            mPressCount--;
            // An unmatched release, such as a note-off for a key at count 0, wraps the byte to
            // 255; resetting it to 0 keeps the note from reading as 255 presses.
            if (--PressedNotes[note] == 255)
            {
                PressedNotes[note] = 0;
            }

            if (mPressCount < 0)
            {
                mPressCount = 0;
            }

            if (OnMidiKeyboardNotePressed != null)
            {
                OnMidiKeyboardNotePressed(note, 127, MidiStatus.NoteOff, 2);
            }
        }

        public void UserPressedNote(int id, byte note)
        {
            // A second press with an id that already holds a note is ignored, so each id holds at
            // most one note.
            if (UserPressedNotes[id] == 255)
            {
                AddPressedNote(note);
                UserPressedNotes[id] = note;

                if (OnUserMidiKeyboardNotePressed != null)
                {
                    OnUserMidiKeyboardNotePressed(note, 127, MidiStatus.NoteOn, 1);
                }
            }
        }

        /// <summary>
        /// Returns false when the id holds no note; otherwise releases that note and frees the
        /// slot.
        /// </summary>
        public bool UserTryUnpressedNote(int id)
        {
            if (UserPressedNotes[id] != 255)
            {
                byte note = UserPressedNotes[id];
                RemovePressedNote(note);
                UserPressedNotes[id] = 255;

                if (OnUserMidiKeyboardNotePressed != null)
                {
                    OnUserMidiKeyboardNotePressed(note, 127, MidiStatus.NoteOff, 2);
                }

                return true;
            }
            return false;
        }
    }
}
