/*
 * Shows a 6-by-4 grid of drum pads tied to MIDI notes 0 to 23 and keeps the pads in step with MIDI
 * traffic. Pressing or releasing a pad sends a NoteOn or NoteOff to the sound engine's MIDI
 * handler. Keyboard notes from that handler, and message batches the sequencer has processed, both
 * go to a HoldingNotesManager, whose own note event presses or releases the matching pad. Each GUI
 * tick lets every pad update itself, and the selected pattern and track set the pad colour and
 * labels.
 */
using SharpDepend.Datatypes;
using SoundEngine3.MIDI.Meta;
using System;
using System.Collections.Generic;
using System.Linq;
using ValraVo.Graphics.Components;
using ValraVo.Graphics.GUI;
using ValraVo.Misc;
using ValraVo.Resources;

namespace ValraVo.PageControls
{
    public class DrumPads : PanelRoll
    {
        private IValraVoApplication mApplication;
        private SoundEngine3.SequenceContent.Pattern mSelectedPattern;
        private SoundEngine3.SequenceContent.Track mSelectedTrack;
        private HoldingNotesManager mHoldingNotesManager = new HoldingNotesManager();
        /// <summary>
        /// Maps a note number to its pad. Initialize fills it with keys 0 to 23, so notes outside
        /// that range have no pad.
        /// </summary>
        private Dictionary<int, DrumKey> mKeyNoteMap = new Dictionary<int, DrumKey>();
        

        public DrumPads(BasicGuiManager gui, IValraVoApplication application)
            : base(gui, application)
        {
            mApplication = application;
            BackgroundColor = GlobalColors.Grid2;
            Name = "Drum pads";

            // Events are hooked before Initialize fills mKeyNoteMap; until then the handlers find
            // no pads and change nothing.
            application.Core.OnGUIUpdate += Core_OnGUIUpdate;
            application.Core.SoundEngine.Sequencer.OnMidiMessageProcessed += Sequencer_OnMidiMessageProcessed;
            application.Core.SoundEngine.MidiHandler.OnMidiKeyboardNotePressed += MidiHandler_OnMidiKeyboardNotePressed;
            mHoldingNotesManager.OnMidiKeyboardNotePressed += MHoldingNotesManager_OnMidiKeyboardNotePressed;
            
        }

        private void MidiHandler_OnMidiKeyboardNotePressed(byte note, byte velocity, MidiStatus status, double deltaFrame)
        {
            // Keyboard NoteOn and NoteOff update the holding-notes manager's pressed notes; any
            // other status is ignored.
            if (status == MidiStatus.NoteOn)
            {
                mHoldingNotesManager.AddPressedNote(note);
            }
            else if (status == MidiStatus.NoteOff)
            {
                mHoldingNotesManager.RemovePressedNote(note);
            }
        }

        private void Sequencer_OnMidiMessageProcessed(List<MidiMessage> midiMessages)
        {
            // Each processed batch is passed on with the current pattern and track selection,
            // which stay null until a selection has been set.
            mHoldingNotesManager.ProcessMessages(midiMessages, mSelectedPattern, mSelectedTrack);
        }

        private void MHoldingNotesManager_OnMidiKeyboardNotePressed(byte note, byte velocity, MidiStatus status, double deltaFrame)
        {
            // Notes without a pad are dropped, so a keyboard note 40 changes nothing on the 24-pad
            // grid.
            if (mKeyNoteMap.ContainsKey(note))
            {
                if (status == MidiStatus.NoteOn)
                {
                    mKeyNoteMap[note].Press(velocity);
                }
                else if (status == MidiStatus.NoteOff)
                {
                    mKeyNoteMap[note].Unpress();
                }
            }
        }


        private void Core_OnGUIUpdate()
        {
            // Runs once per GUI tick so every pad can advance its own visual state.
            foreach (var item in mKeyNoteMap)
            {
                item.Value.UpdateDrum();
            }
        }

        public override SoundEngine3.SequenceContent.Pattern SelectedPattern
        {
            get
            {
                return mSelectedPattern;
            }
            set
            {
                mSelectedPattern = value;


                // A null pattern is stored but leaves pad colours and pressed states as they were.
                // A real pattern tints every pad with its colour and clears any pressed state.
                if (value != null)
                {
                    foreach (var item in mKeyNoteMap)
                    {
                        item.Value.SetKeyColor(new Color(value.Color));
                        item.Value.ResetPressing();
                    }
                }
            }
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
                var parts = this.GetParts();
                // Labels part i for every i below both 127 and parts.Count, using the
                // synthesizer's label for note i. Initialize adds pad i as the i-th part, so with
                // 24 pads, parts 0 to 23 get labels.
                for (int i = 0; i < 127; i++)
                {
                    if (i < parts.Count)
                    {
                        var key = syn.GetNoteKeyLabel(i);
                        var button = parts[i] as Button;
                        button.Label.Text = key;
                    }
                }
            }
        }

        public override void Initialize()
        {
            // Pads are numbered row by row, so the pad at column x, row y gets note y*6+x.
            byte i = 0;
            for (int y = 0; y < 4; y++)
            {
                for (int x = 0; x < 6; x++)
                {
                    var button = new DrumKey(EngineCore, true);
                    button.DimensionInProcent = true;
                    // Sizes are percentages of the panel: 100/6 wide and 100/4 tall. Position is
                    // taken from the full size before 0.5 is subtracted, which leaves a gap. For
                    // x=2, y=1 the pad sits at 33.33, 25 and measures about 16.17 by 24.5.
                    button.Width = 16.666666666666668;
                    button.Height = 25;
                    button.X = button.Width * x;
                    button.Y = button.Height * y;
                    button.Width -= 0.5f;
                    button.Height -= 0.5f;
                    button.Events.OnMousePressing += Button_OnClick;
                    button.Events.OnMouseUnpressing += Button_OnClicked;
                    mKeyNoteMap.Add(i, button);
                    // The post-increment stores the same note used as the map key, then moves on
                    // to the next one. The note is boxed as a byte, which the click handlers need:
                    // unboxing with (byte) only succeeds when the boxed value is exactly a byte.
                    button.Tag = (object)i++;
                    AddPart(button);
                }
            }


        }

        private void Button_OnClick(object sender, double x, double y, int id)
        {
            // A pad press sends a NoteOn for the pad's note at velocity 127 straight to the MIDI
            // handler, with a delta frame of 0.
            var midiKeyboardMessage = MidiData.Default;
            midiKeyboardMessage.Status = MidiStatus.NoteOn;
            midiKeyboardMessage.Parameter1 = (byte)(sender as Button).Tag;
            midiKeyboardMessage.Parameter2 = 127;
            Application.Core.SoundEngine.MidiHandler.ProcessShortData(ref midiKeyboardMessage, 0);
        }

        private void Button_OnClicked(object sender, double x, double y, int id)
        {
            // Releasing a pad sends the matching NoteOff for the same note, also with velocity
            // 127.
            var midiKeyboardMessage = MidiData.Default;
            midiKeyboardMessage.Status = MidiStatus.NoteOff;
            midiKeyboardMessage.Parameter1 = (byte)(sender as Button).Tag;
            midiKeyboardMessage.Parameter2 = 127;
            Application.Core.SoundEngine.MidiHandler.ProcessShortData(ref midiKeyboardMessage, 0);
        }
    }
}
