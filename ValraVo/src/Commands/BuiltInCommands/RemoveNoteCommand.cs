/*
 * Removes one note from a sequence, and also from the instrument-area selection if it was
 * selected. Undo adds the same Note object back to the same sequence without selecting it again.
 * The constructor rejects null arguments and captures the sequencer and the instrument area from
 * the application at that moment.
 */
using System;
using SoundEngine3.SequenceContent;
using RaltaTo.Core.Album;
using ValraVo.Network.Messages;

namespace ValraVo.Commands.BuiltInCommands
{
     class RemoveNoteCommand : BaseCommand
    {
        SoundEngine3.SequenceEngine mSequenceEngine;
        Sequence mFromSequence;
        Note mNote;

        TrackArea.InstrumentAreaHandler mInstrumentAreaHandler;

        public override object[] ReferenceObjects
        {
            get { return RefereceObject(mFromSequence.PatternParent); }
        }


        public RemoveNoteCommand(IValraVoApplication application, Sequence removeNoteFromSequence, Note note)
        {
            if (application == null) throw new ArgumentNullException("application");
            if (removeNoteFromSequence == null) throw new ArgumentNullException("removeNoteFromSequence");
            if (note == null) throw new ArgumentNullException("note");

            this.mSequenceEngine = application.Core.SoundEngine.Sequencer;
            this.mFromSequence = removeNoteFromSequence;
            this.mNote = note;

            this.mInstrumentAreaHandler = application.Core.InstrumentAndEventAreaManagerWrapper.InstrumentAreaManager;
        }


        protected override void Execute()
        {
            mFromSequence.RemoveNote(mNote);

            // Deselecting after the removal keeps the selection from holding a note that is no
            // longer in the sequence.
            if (mInstrumentAreaHandler.Editor.SelectorHandler.IsSelected(mNote))
            {
                mInstrumentAreaHandler.Editor.SelectorHandler.RemoveSelect(mNote);
            }
        }

        protected override void UnExecute()
        {
            mFromSequence.AddNote(mNote);
        }


        public override string ToString()
        {
            return "Removed note.";
        }

    }
}
