/*
 * Moves each given note's start to the snap position returned by the instrument area, and moves it
 * back on undo. Both the old and the snapped starts are worked out in the constructor. Execute and
 * UnExecute only write the stored values, so the snap setting at execute time has no effect.
 * Lengths are not touched.
 */
using System.Collections.Generic;
using System.Linq;
using SoundEngine3.SequenceContent;
using RaltaTo.Core.Album;

namespace ValraVo.Commands.BuiltInCommands
{
    class SnapNotesToNearestCommand : BaseCommand
    {
        IValraVoApplication mApplication;

        IEnumerable<Note> mNotes;

        Dictionary<Note, double> mOldStarts = new Dictionary<Note, double>();
        Dictionary<Note, double> mNewStarts = new Dictionary<Note, double>();

        public SnapNotesToNearestCommand(IValraVoApplication application, IEnumerable<Note> notes)
        {
            mApplication = application;
            mNotes = notes;

            foreach(Note note in mNotes)
            {
                // Dictionary.Add throws ArgumentException if the same note appears twice in the
                // input.
                mOldStarts.Add(note, note.Start);
                // Example: if Snap maps 97 to 96, the note gets 97 in mOldStarts and 96 in
                // mNewStarts.
                double newTick = mApplication.Core.InstrumentAndEventAreaManagerWrapper.InstrumentAreaManager.Snap(note.Start);
                mNewStarts.Add(note, newTick);
            }
        }

        public override object[] ReferenceObjects
        {
            get
            {
                List<object> refs = new List<object>();

                foreach (Note note in mNotes)
                {
                    refs.Add(note.BelongsToSequence.PatternParent);
                    refs.Add(note.BelongsToSequence);
                }

                return refs.ToArray();
            }
        }

        protected override void Execute()
        {
            foreach(var pair in mNewStarts)
            {
                Note note = pair.Key;
                double start = pair.Value;

                note.Start = start;
            }
        }

        protected override void UnExecute()
        {
            foreach (var pair in mOldStarts)
            {
                Note note = pair.Key;
                double start = pair.Value;

                note.Start = start;
            }
        }
    }
}
