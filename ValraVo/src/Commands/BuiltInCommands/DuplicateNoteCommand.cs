/*
 * Duplicates a set of notes so that the copies follow right after the selection, as one undoable
 * step. The first Execute measures the span of the selection, creates one shifted copy per note,
 * and merges an AddNoteCommand for each copy into this command. Later runs reuse those copies.
 * After running, the copies become the selection, and undo takes them out of the selection again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SoundEngine3.SequenceContent;
using RaltaTo.Core.Album;
using ValraVo.TrackArea;
using SoundEngine3;

namespace ValraVo.Commands.BuiltInCommands
{
    class DuplicateNoteCommand : BaseCommand
    {
        IValraVoApplication mApplication;

        List<Note> mNotes;
        List<Note> mNewNotes;

        public override object[] ReferenceObjects
        {
            get
            {
                // Each note adds its pattern and its sequence, so the array can hold the same
                // object more than once.
                List<object> refs = new List<object>();

                foreach(Note note in mNotes)
                {
                    refs.Add(note.BelongsToSequence.PatternParent);
                    refs.Add(note.BelongsToSequence);
                }

                foreach(Note note in mNewNotes)
                {
                    refs.Add(note.BelongsToSequence.PatternParent);
                    refs.Add(note.BelongsToSequence);
                }

                return refs.ToArray();
            }
        }

        public DuplicateNoteCommand(IValraVoApplication application, IEnumerable<Note> notes)
        {
            mNotes = notes.ToList();
            mApplication = application;
        }

        protected override void Execute()
        {
            // Copies are only built on the first run, so a redo works with the same Note objects
            // that the selection and the merged commands already refer to.
            if (mNewNotes == null)
            {
                mNewNotes = new List<Note>(mNotes.Count);

                double minStart = double.MaxValue;
                double maxEnd = double.MinValue;
                foreach(Note note in mNotes)
                {
                    minStart = Math.Min(note.Start, minStart);
                    maxEnd = Math.Max(note.Start + note.DisplayLength, maxEnd);
                }

                // Example: notes at 0 with display length 4 and at 8 with display length 2 give
                // minStart 0, maxEnd 10 and Length 10, so the copies land at 10 and 18. An empty
                // list creates no copies.
                double Length = maxEnd - minStart;

                foreach(Note oldNote in mNotes)
                {
                    Note newNote = mApplication.Core.SoundEngine.Sequencer.CreateNote();
                    // CopyNote runs before the shift, so the copy begins at its source's start and
                    // is then moved by Length.
                    oldNote.CopyNote(newNote);
                    newNote.Start += Length;

                    mNewNotes.Add(newNote);

                    // Each copy is added to the sequence of the note it was copied from.
                    AddNoteCommand c = new AddNoteCommand(mApplication, oldNote.BelongsToSequence, newNote);
                    this.Merge(c);

                }

            }
        }

        protected override void OnExecuted()
        {
            mApplication.Core.InstrumentAndEventAreaManagerWrapper.InstrumentAreaManager.Editor.SelectorHandler.SetSelect(mNewNotes);
        }

        protected override void UnExecute()
        {
            // Only the selection is changed here.
            foreach(Note newNote in mNewNotes)
                if (mApplication.Core.InstrumentAndEventAreaManagerWrapper.InstrumentAreaManager.Editor.SelectorHandler.SelectedObjects.Contains(newNote))
                        mApplication.Core.InstrumentAndEventAreaManagerWrapper.InstrumentAreaManager.Editor.SelectorHandler.RemoveSelect(newNote);
        }


        public override string ToString()
        {
            return "Duplicate note.";
        }

    }
}
