/*
 * Moves and resizes notes in the instrument area through the shared transform base. In both
 * directions it then sends a Transform network update for each note. The pattern passed in by the
 * caller is the one reported as touched.
 */
using System.Collections.Generic;
using SoundEngine3.SequenceContent;
using RaltaTo.Core.Album;
using ValraVo.Network.Messages;

namespace ValraVo.Commands.BuiltInCommands
{
    class TransformNoteCommand : BaseTransformCommand<Note, BasicSequenceState>
    {
        Pattern mInPattern;

        public override object[] ReferenceObjects
        {
            get { return RefereceObject(mInPattern); }
        }

        public TransformNoteCommand(IValraVoApplication application, Pattern inPattern, IEnumerable<Note> notes)
            : base(application, application.Core.InstrumentAndEventAreaManagerWrapper.InstrumentAreaManager, notes)
        {
            mInPattern = inPattern;
        }

        protected override void Execute()
        {
            // The base runs first, so each update carries the note's state after the change; in
            // UnExecute, after the undo.
            base.Execute();
            foreach (Note n in SequenceObjects)
            {
                Application.Core.Network.UpdateNote(n.BelongsToSequence, n, NoteMessage.NoteActionEnum.Transform);
            }
        }

        protected override void UnExecute()
        {
            base.UnExecute();
            foreach (Note n in SequenceObjects)
            {
                Application.Core.Network.UpdateNote(n.BelongsToSequence, n, NoteMessage.NoteActionEnum.Transform);
            }
        }


        public override string ToString()
        {
            return "Transformed note.";
        }
    }
}
