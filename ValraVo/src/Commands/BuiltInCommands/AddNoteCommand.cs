/*
 * Wraps adding one note to a sequence as an undoable step and mirrors each change to the network
 * layer. Either constructor fixes the note when the command is built. One creates the note through
 * the sequencer from start, length, key and velocity, and the other takes a note that already
 * exists. Execute adds the note and sends an Add message. UnExecute sends Remove, drops the note
 * from the instrument editor's selection and removes it. Dispose sends Delete and has the
 * sequencer delete the note.
 */
using SoundEngine3;
using SoundEngine3.SequenceContent;
using System;
using System.Collections.Generic;
using ValraVo.Commands.BuiltInCommands;
using ValraVo.TrackArea;

namespace ValraVo.Commands.BuiltInCommands
{
    /// <summary>
    /// An UnDo/ReDo able command.
    /// </summary>
    public class AddNoteCommand : BaseCommand
    {
        IValraVoApplication mApplication;
        SequenceEngine mSequenceEngine;
        Sequence mInSequence;
        Note mNote;
        InstrumentAreaHandler mInstrumentAreaHandler;


        /// <summary>
        /// The referenced objects.
        /// </summary>
        public override object[] ReferenceObjects
        {
            get
            {
                // The command is tied to the pattern that owns the sequence, so the undo manager's
                // reference-object search finds it when that pattern is passed in.
                return RefereceObject(mInSequence.PatternParent);
            }
        }

        /// <summary>
        /// Returns note beeing added.
        /// </summary>
        public Note AddedNote
        {
            get
            {
                return mNote;
            }
        }

        /// <summary>
        /// Creates a new instance of the AddNoteCommand.
        /// </summary>
        /// <remarks>
        /// This object serves as a UndoRedo place.
        /// </remarks>
        public AddNoteCommand(IValraVoApplication application, 
            Sequence addNoteInSequence, double start, double length, byte noteKey, byte velocity)
        {
            if (application == null)
                throw new ArgumentNullException("application");

            if (addNoteInSequence == null)
                throw new ArgumentNullException("addNoteInSequence");

            mApplication = application;
            // The sequencer and the instrument area handler are read once here and kept for the
            // command's whole lifetime.
            mSequenceEngine = application.Core.SoundEngine.Sequencer;
            mInstrumentAreaHandler = application.Core.InstrumentAndEventAreaManagerWrapper.InstrumentAreaManager;

            // The note is only created here; it does not enter the sequence until Execute runs.
            var addNote = mSequenceEngine.CreateNote();
            addNote.Start = start;
            addNote.Length = length;
            addNote.NoteKey = noteKey;

            addNote.Velocity = velocity;

            mInSequence = addNoteInSequence;
            mNote = addNote;
        }

        /// <summary>
        /// Creates a new instance of the AddNoteCommand for an existing note.
        /// </summary>
        public AddNoteCommand(IValraVoApplication application, Sequence addNoteInSequence, Note newNote)
        {
            if (application == null)
                throw new ArgumentNullException("application");

            if (addNoteInSequence == null)
                throw new ArgumentNullException("addNoteInSequence");

            if (newNote == null)
                throw new ArgumentNullException("newNote");

            
            mApplication = application;
            mSequenceEngine = application.Core.SoundEngine.Sequencer;
            mInstrumentAreaHandler = application.Core.InstrumentAndEventAreaManagerWrapper.InstrumentAreaManager;

            mInSequence = addNoteInSequence;
            mNote = newNote;
        }

        /// <inheritdoc/>
        protected override void Execute()
        {
            mInSequence.AddNote(mNote);

            mApplication.Core.Network.UpdateNote(mInSequence, mNote, ValraVo.Network.Messages.NoteMessage.NoteActionEnum.Add);
        }

        /// <inheritdoc/>
        protected override void UnExecute()
        {
            mApplication.Core.Network.UpdateNote(mInSequence, mNote, ValraVo.Network.Messages.NoteMessage.NoteActionEnum.Remove);
            // The note is taken out of the editor's selector before it leaves the sequence. The
            // IsSelected check skips RemoveSelect for a note that was not selected.
            if (mInstrumentAreaHandler.Editor.SelectorHandler.IsSelected(mNote))
                mInstrumentAreaHandler.Editor.SelectorHandler.RemoveSelect(mNote);
            mInSequence.RemoveNote(mNote);
        }

        /// <inheritdoc/>
        public override void Dispose()
        {
            // The Delete message goes out before DeleteNote is called. Afterwards base.Dispose
            // disposes any merged commands.
            mApplication.Core.Network.UpdateNote(mInSequence, mNote, ValraVo.Network.Messages.NoteMessage.NoteActionEnum.Delete);
            mSequenceEngine.DeleteNote(mNote);

            base.Dispose();
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            return "Added note.";
        }
    }
}
