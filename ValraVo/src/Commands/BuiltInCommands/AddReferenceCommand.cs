/*
 * Wraps placing a reference to a pattern on a track as an undoable step and mirrors each change
 * over the network. The first constructor creates a new reference with the given start, length and
 * track index. The second reuses an existing reference and takes the pattern from it. Execute adds
 * the reference to the sequencer and sends Add. UnExecute removes it, clears it from the track
 * editor's selection and sends Remove. Dispose deletes it and sends Delete.
 */
using SoundEngine3;
using SoundEngine3.SequenceContent;
using System.Collections.Generic;
using ValraVo.Commands.BuiltInCommands;
using ValraVo.TrackArea;

namespace ValraVo.Commands.BuiltInCommands
{
    /// <summary>
    /// An UnDo/ReDo able command.
    /// </summary>
    public class AddReferenceCommand : BaseCommand
    {
        IValraVoApplication mApplication;
        SequenceEngine mSequenceEngine;
        Pattern mInPattern;
        Reference mReference;
        TrackAreaHandler mTrackAreaHandler;

        /// <summary>
        /// The referenced objects.
        /// </summary>
        public override object[] ReferenceObjects
        {
            get
            {
                return RefereceObject(mInPattern);
            }
        }

        /// <summary>
        /// Returns adde reference.
        /// </summary>
        public Reference AddedReference
        {
            get
            {
                return mReference;
            }
        }

        /// <summary>
        /// Creates a new instance of the AddReferenceCommand.
        /// </summary>
        /// <remarks>
        /// This object serves as a UndoRedo place.
        /// </remarks>
        public AddReferenceCommand(
            IValraVoApplication application, 
            Pattern inPattern, double start, double length, short trackIndex)
        {
            mApplication = application;
            mSequenceEngine = application.Core.SoundEngine.Sequencer;
            // The track area handler is kept so UnExecute can clear the reference from the track
            // editor's selection.
            mTrackAreaHandler = application.Core.TrackAreaManager;

            var createReference = mSequenceEngine.CreateReference(inPattern);
            createReference.Start = start;
            createReference.Length = length;
            createReference.TrackStationIndex = trackIndex;

            mInPattern = inPattern;
            mReference = createReference;
        }

        /// <summary>
        /// Creates a new instance of the AddReferenceCommand for an existing reference.
        /// </summary>
        public AddReferenceCommand(IValraVoApplication application, Reference existingReference)
        {
            mApplication = application;
            mSequenceEngine = application.Core.SoundEngine.Sequencer;
            mTrackAreaHandler = application.Core.TrackAreaManager;

            // The pattern is read from the reference itself, so Execute and UnExecute pass the
            // pattern the reference already points at.
            mInPattern = existingReference.ReferencedToPattern;
            mReference = existingReference;
        }

        /// <inheritdoc/>
        protected override void Execute()
        {
            mSequenceEngine.AddReference(mInPattern, mReference);

            mApplication.Core.Network.UpdateReference(mInPattern, mReference, ValraVo.Network.Messages.ReferenceMessage.ReferenceActionEnum.Add);
        }

        /// <inheritdoc/>
        protected override void UnExecute()
        {
            // Here the sequencer removal comes first and the Remove message comes last, the
            // reverse of Execute's order.
            mSequenceEngine.RemoveReference(mInPattern, mReference);
            if (mTrackAreaHandler.Editor.SelectorHandler.IsSelected(mReference))
                mTrackAreaHandler.Editor.SelectorHandler.RemoveSelect(mReference);

            mApplication.Core.Network.UpdateReference(mInPattern, mReference, ValraVo.Network.Messages.ReferenceMessage.ReferenceActionEnum.Remove);
        }

        /// <inheritdoc/>
        public override void Dispose()
        {
            // The reference is deleted and the Delete message sent only when the reference ID is
            // zero or positive. With a negative ID both steps are skipped, but base.Dispose still
            // disposes any merged commands.
            if (mReference.ID >= 0)
            {
                mSequenceEngine.DeleteReference(mReference);
                mApplication.Core.Network.UpdateReference(mInPattern, mReference, ValraVo.Network.Messages.ReferenceMessage.ReferenceActionEnum.Delete);
            }

            base.Dispose();
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            return "Added reference.";
        }
    }
}
