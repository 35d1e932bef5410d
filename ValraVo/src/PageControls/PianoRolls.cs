/*
 * Piano roll panel holding a full-size PianoPanel whose key presses and releases become NoteOn and
 * NoteOff messages sent to the sound engine's MIDI handler. mPressingNotes records the held notes,
 * so pressing a key that is already held sends nothing and releasing a key that is not held is
 * ignored. When the sequencer stops, every held note is released.
 */
using SharpDepend.Datatypes;
using SoundEngine3.MIDI.Meta;
using System;
using System.Collections.Generic;
using ValraVo.Graphics.Components;
using ValraVo.Graphics.GUI;

namespace ValraVo.PageControls
{
    public class PianoRolls : PanelRoll
    {
        private PianoPanel mBox;
        private HashSet<int> mPressingNotes = new HashSet<int>();

        public PianoRolls(BasicGuiManager gui, IValraVoApplication application)
            : base(gui, application)
        {
            BackgroundColor = Color.Black;

            mBox = new PianoPanel(gui, true);
            mBox.DimensionInProcent = true;
            mBox.Width = 100;
            mBox.Height = 100;
            mBox.OnNotePressed += MBox_OnNotePressed;
            mBox.OnNoteReleased += MBox_OnNoteReleased;
            AddPart(mBox);

            application.Core.SoundEngine.OnSequencerStateChanged += SoundEngine_OnSequencerStateChanged;
            Name = "PianoRolls";
        }
        
        private void SoundEngine_OnSequencerStateChanged(SoundEngine3.SequencerState state)
        {
            switch (state)
            {
                case SoundEngine3.SequencerState.Stop:
                    // Iterates a copy because MBox_OnNoteReleased removes each note from
                    // mPressingNotes, and changing a HashSet inside its own foreach throws
                    // InvalidOperationException. With notes 60 and 64 held, two NoteOffs go out
                    // and the set ends empty.
                    foreach (int key in new List<int>(mPressingNotes))
                    {
                        MBox_OnNoteReleased(key);
                    }
                    mPressingNotes.Clear();
                    break;
            }
        }
        /// <summary>
        /// Only stores the pattern; nothing on this panel reacts to it.
        /// </summary>
        public override SoundEngine3.SequenceContent.Pattern SelectedPattern
        {
            get;
            set;
        }
        public override SoundEngine3.SequenceContent.Track SelectedTrack
        {
            get
            {
                return mSelectedTrack;
            }

            set
            {
                mSelectedTrack = value;

                var syn = value.DspSynthesizer;
            }
        }

        /// <summary>
        /// Nothing to do here, because the piano is built in the constructor.
        /// </summary>
        public override void Initialize()
        {

        }

        private void MBox_OnNotePressed(int note, int velocity)
        {
            // A key that is already held sends no second NoteOn. The note is added to the set only
            // after its message is sent.
            if (mPressingNotes.Contains(note))
            {

            }
            else
            {
                var midiKeyboardMessage = MidiData.Default;
                midiKeyboardMessage.Status = MidiStatus.NoteOn;
                midiKeyboardMessage.Parameter1 = (byte)note;
                midiKeyboardMessage.Parameter2 = (byte)velocity;
                Application.Core.SoundEngine.MidiHandler.ProcessShortData(ref midiKeyboardMessage, 0);
                mPressingNotes.Add(note);
            }
        }

        private void MBox_OnNoteReleased(int note)
        {
            // A release always uses velocity 127, whatever the velocity of the press was.
            if (mPressingNotes.Contains(note))
            {
                var midiKeyboardMessage = MidiData.Default;
                midiKeyboardMessage.Status = MidiStatus.NoteOff;
                midiKeyboardMessage.Parameter1 = (byte)note;
                midiKeyboardMessage.Parameter2 = (byte)127;
                Application.Core.SoundEngine.MidiHandler.ProcessShortData(ref midiKeyboardMessage, 0);
                mPressingNotes.Remove(note);
            }
            else
            {
            }
        }

        private SoundEngine3.SequenceContent.Track mSelectedTrack;

    }
}
