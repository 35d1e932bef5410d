/*
 * Gives one reference its own copy of its pattern, so later edits through it no longer reach other
 * references to the original. The first Execute creates a pattern with the same name and copies
 * every sequence's notes and every event into it. It then builds a reference with the old start,
 * length, track and auto-justify flag. Finally it merges an add of the new reference, followed by
 * a removal of the old one. The command reports no touched objects.
 */
using RaltaTo.Core.Album;
using SoundEngine3.SequenceContent;
using SoundEngine3;
using ValraVo.Network.Messages;

namespace ValraVo.Commands.BuiltInCommands
{
     class UniqueReferenceCommand : BaseCommand
    {
        IValraVoApplication mApplication;

        Reference mOldReference;
        Reference mNewReference;

        public override object[] ReferenceObjects
        {
            get { return new object[0]; }
        }

        public UniqueReferenceCommand(IValraVoApplication application, Reference reference)
        {
            mApplication = application;
            mOldReference = reference;
        }


        protected override void Execute()
        {
            if (mNewReference == null)
            {
                Pattern pattern = mApplication.Core.ZSController.CreatePattern(mOldReference.ReferencedToPattern.Name);

                this.CopyPattern(mOldReference.ReferencedToPattern, pattern);

                Reference reference = mApplication.Core.SoundEngine.Sequencer.CreateReference(pattern);

                reference.Start = mOldReference.Start;
                reference.Length = mOldReference.Length;
                reference.TrackStationIndex = mOldReference.TrackStationIndex;
                reference.AutoJustifyLength = mOldReference.AutoJustifyLength;

                mNewReference = reference;

                AddReferenceCommand a = new AddReferenceCommand(mApplication, mNewReference);
                Merge(a);

                RemoveReferenceCommand r = new RemoveReferenceCommand(mApplication, mOldReference);
                Merge(r);

            }
        }

        private void CopyPattern(Pattern source, Pattern destination)
        {
            foreach(Sequence sequence in source.Sequences)
            {
                // Each new sequence is created for the same track as its source sequence, tied to
                // the destination pattern, and then filled by CopyNotes.
                Sequence newSequence = mApplication.Core.SoundEngine.Sequencer.CreateSequence(sequence.ReferencedToTrack, destination);
                sequence.CopyNotes(newSequence);
            }

            foreach(Event e in source.Events)
            {
                // Each event is created fresh, filled by CopyEvent, and only then added to the
                // destination.
                Event newEvent = mApplication.Core.SoundEngine.Sequencer.CreateEvent();
                e.CopyEvent(newEvent);
                destination.AddEvent(newEvent);
            }
        }

        protected override void UnExecute()
        {
        }


        public override string ToString()
        {
             return "Unique reference.";
        }
    }
}
