/*
 * Duplicates a set of track references so that the copies follow right after the selection, as one
 * undoable step. The first Execute measures the span covered by the references. It then creates,
 * for each one, a new reference to the same pattern, shifted by that span, and merges an
 * AddReferenceCommand per copy. After running, the copies become the track-area selection, and
 * undo only deselects them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RaltaTo.Core.Album;
using SoundEngine3.SequenceContent;
using ValraVo.TrackArea;
using RaltaTo;

namespace ValraVo.Commands.BuiltInCommands
{
    class DuplicateReferenceCommand : BaseCommand
    {
        IValraVoApplication mApplication;

        List<Reference> mReferences;
        List<Reference> mNewReferences;

        public override object[] ReferenceObjects
        {
            get
            {
                List<object> refs = new List<object>();

                // Originals and copies point at the same patterns, so each pattern appears at
                // least twice.
                foreach (Reference reference in mReferences)
                {
                    refs.Add(reference.ReferencedToPattern);
                }

                foreach (Reference reference in mNewReferences)
                {
                    refs.Add(reference.ReferencedToPattern);
                }

                return refs.ToArray();
            }
        }

        public DuplicateReferenceCommand(IValraVoApplication application, IEnumerable<Reference> references)
        {
            mReferences = references.ToList();
            mApplication = application;
        }

        protected override void Execute()
        {
            // Copies are only built on the first run, so a redo reuses the same Reference objects.
            if (mNewReferences == null)
            {
                mNewReferences = new List<Reference>(mReferences.Count);

                double minStart = double.MaxValue;
                double maxEnd = double.MinValue;
                foreach(Reference reference in mReferences)
                {
                    minStart = Math.Min(reference.Start, minStart);
                    maxEnd = Math.Max(reference.Start + reference.DisplayLength, maxEnd);
                }

                // Example: references at 0 and at 32, each with display length 16, give a span of
                // 48, so the copies start at 48 and 80.
                double Length = maxEnd - minStart;

                foreach(Reference sourceReference in mReferences)
                {
                    Pattern pattern = sourceReference.ReferencedToPattern;
                    // The copy refers to the same Pattern object as its source, so edits to that
                    // pattern show in both.
                    Reference reference = mApplication.Core.SoundEngine.Sequencer.CreateReference(pattern);

                    reference.Start = sourceReference.Start + Length;
                    // AutoJustifyLength is set before Length and DisplayLength, so those explicit
                    // values are the last ones written.
                    reference.AutoJustifyLength = sourceReference.AutoJustifyLength;
                    reference.Length = sourceReference.Length;
                    reference.DisplayLength = sourceReference.DisplayLength;
                    // TrackStationIndex keeps the copy on its source's track.
                    reference.TrackStationIndex = sourceReference.TrackStationIndex;

                    mNewReferences.Add(reference);

                    AddReferenceCommand r = new AddReferenceCommand(mApplication, reference);
                    this.Merge(r);
                }

            }
        }

        protected override void OnExecuted()
        {
            mApplication.Core.TrackAreaManager.Editor.SelectorHandler.SetSelect(mNewReferences);
        }

        protected override void UnExecute()
        {
            foreach (Reference reference in mNewReferences)
                if (mApplication.Core.TrackAreaManager.Editor.SelectorHandler.SelectedObjects.Contains(reference))
                    mApplication.Core.TrackAreaManager.Editor.SelectorHandler.RemoveSelect(reference);
        }

        public override string ToString()
        {
            return "Duplicate reference.";
        }

    }
}
