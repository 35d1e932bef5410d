/*
 * Edits the notes of the current pattern in the instrument area, on top of the base sequencer
 * editor. A press in the top 30 screen pixels picks a timeline pointer instead of a note. Dragging
 * that pointer sets the sequencer's permanent ppq position, clamped at zero, when
 * PermanentPatternContains accepts the selected pattern. All other presses and moves go to the
 * base editor. New notes are added to the track's sequence with length LastNoteLength. Cloning and
 * removal go through the controller, and transforms use a TransformNoteCommand.
 */
using ValraVo.Commands;
using ValraVo.Commands.BuiltInCommands;
using ValraVo.TrackArea.Events;
using SharpDepend.Datatypes;
using SharpDepend;
using SoundEngine3.SequenceContent;
using System.Collections.Generic;

namespace ValraVo.TrackArea
{
    //Manages moving, adding, resizing notes.
    public class InstrumentAreaEditor : BaseSequencerEditor<InstrumentAreaArgs, Note, BasicSequenceState>
    {
        /// <summary>
        /// The handler, stored under its concrete type; used for the host context, the selected
        /// pattern, track position conversion and sequence lookup.
        /// </summary>
        private InstrumentAreaHandler mInstrumentArea;

        /// <summary>
        /// Pick result written by the last MouseDown.
        /// </summary>
        private SequenceObjectPickResult mPickResult;
        /// <summary>
        /// Set in MouseDown only when the timeline pointer is grabbed; while it is non-null,
        /// MouseMove skips the base editor. MouseUp clears it.
        /// </summary>
        private HoveredInfo<Note> mMovingObject;

        public InstrumentAreaEditor(InstrumentAreaHandler instrumentArea, double noteHeight)
            : base(instrumentArea, noteHeight)
        {
            mInstrumentArea = instrumentArea;
        }

        protected override void OnInitialized()
        {
            // Subscribing here resets LastNoteLength each time the core finishes loading.
            mInstrumentArea.HostContext.Application.Core.OnLoaded += Core_OnLoaded;
        }

        private void Core_OnLoaded()
        {
            // New notes default to one quarter note, because PpqResolution is the number of ticks
            // per quarter; a resolution of 96 gives 96-tick notes.
            LastNoteLength = mInstrumentArea.HostContext.Application.Core.Time.PpqResolution;
        }

        public override void PickObject(double screenX, double screenY, out SequenceObjectPickResult result, out HoveredInfo<Note> hoveredInfo)
        {
            // The band 0 <= screenY < 30 is the timeline strip: y = 12 picks the pointer, while y
            // = 30 goes to the base pick.
            if (screenY >= 0 && screenY < 30)
            {
                hoveredInfo = new HoveredInfo<Note>();
                // -1 marks that no event point is involved.
                hoveredInfo.EventPointIndex = -1;
                result = SequenceObjectPickResult.Point;
                hoveredInfo.TimelinePointer = true;
            }
            else
            {
                base.PickObject(screenX, screenY, out result, out hoveredInfo);
            }
        }

        public override void MouseDown(ToolButton tool, InstrumentAreaArgs args)
        {
            HoveredInfo<Note> hoveredObj;
            PickObject(args.PositionX, args.PositionY, out mPickResult, out hoveredObj);


            // A null hit means nothing was picked, and the base editor handles the press.
            if (hoveredObj != null)
            {
                if (hoveredObj.TimelinePointer)
                {
                    // Stored so that the following MouseMove calls keep dragging the pointer.
                    mMovingObject = hoveredObj;


                    if (mInstrumentArea.HostContext.Application.Core.SoundEngine.Sequencer.PermanentPatternContains(mInstrumentArea.SelectedPattern))
                    {
                        double ppq = mInstrumentArea.GetTrackPositionX(args.PositionX, true);

                        // A position left of the start is clamped, for example -35 becomes 0.
                        if (ppq < 0)
                        {
                            ppq = 0;
                        }

                        mInstrumentArea.HostContext.Application.Core.SoundEngine.Sequencer.PermanentPpqPosition = ppq;
                    }
                }
                else
                {
                    // A pick that is not the timeline pointer falls through to normal note
                    // editing.
                    base.MouseDown(tool, args);
                }
            }
            else
            {
                base.MouseDown(tool, args);
            }
        }

        public override void MouseMove(ToolButton tool, InstrumentAreaArgs args)
        {
            HoveredInfo<Note> moving = mMovingObject;

            if (moving != null)
            {
                // mMovingObject is set only for timeline pointers, so in practice this is the path
                // taken while it is non-null.
                if (moving.TimelinePointer)
                {
                    if (mInstrumentArea.HostContext.Application.Core.SoundEngine.Sequencer.PermanentPatternContains(mInstrumentArea.SelectedPattern))
                    {
                        double ppq = mInstrumentArea.GetTrackPositionX(args.PositionX, true);

                        if (ppq < 0)
                        {
                            ppq = 0;
                        }

                        mInstrumentArea.HostContext.Application.Core.SoundEngine.Sequencer.PermanentPpqPosition = ppq;
                    }
                }
            }
            else
            {
                base.MouseMove(tool, args);
            }
        }

        public override void MouseUp(ToolButton tool, InstrumentAreaArgs args)
        {
            // Cleared before the base call, so the next move returns to normal editing.
            mMovingObject = null;

            base.MouseUp(tool, args);
        }

      
        /// <summary>
        /// Returns the first sequence of CurrentPattern, or null when there is no pattern,
        /// Sequences is null, or it is empty.
        /// </summary>
        public static Sequence GetFirstAvailableSequence(InstrumentAreaArgs args)
        {
            if (args.CurrentPattern != null)
            {
                if (args.CurrentPattern.Sequences != null)
                {
                    foreach (var sequence in args.CurrentPattern.Sequences)
                    {
                        return sequence;
                    }
                }
            }

            return null;
        }


        protected override IEnumerable<Note> OnCloned(IEnumerable<Note> objects)
        {
            return Application.Core.ZSController.CloneNotes(objects);
        }

        protected override BaseTransformCommand<Note, BasicSequenceState> OnCreatedTransforCommandObject(IEnumerable<Note> objects)
        {
            // Built from the current selection and CurrentPattern, not from the objects argument.
            return new TransformNoteCommand(Application, SequencerArguments.CurrentPattern, SelectorHandler.SelectedObjects);
        }

        protected override Note OnCreatedObject(double x, double y)
        {
            // The sequence is stored in the arguments before the note is added, so OnRemovedObject
            // later removes notes from the same CurrentSequence.
            SequencerArguments.CurrentSequence = mInstrumentArea.GetOrCreateSequenceFromTrack(this.SequencerArguments);
            Sequence sequence = SequencerArguments.CurrentSequence;


            // y is cast to byte, so a fractional row is truncated, for example 60.7 becomes 60.
            return Application.Core.ZSController.AddNote(sequence, x, LastNoteLength, (byte)y, 127);
        }

        protected override void OnRemovedObject(Note note)
        {
            // Removes the note from the sequence currently held in SequencerArguments.
            Application.Core.ZSController.RemoveNote(note, SequencerArguments.CurrentSequence);
        }
    }
}
