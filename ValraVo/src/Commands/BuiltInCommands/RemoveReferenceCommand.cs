/*
 * Removes one reference from its pattern in the sequencer, announces the change over the network,
 * and drops the reference from the track-area selection. Undo announces the reference and adds it
 * back, but does not select it again.
 */
using System.Collections.Generic;
using RaltaTo.Core.Album;
using SoundEngine3.SequenceContent;
using SoundEngine3;
using ValraVo.Network.Messages;

namespace ValraVo.Commands.BuiltInCommands
{
    public class RemoveReferenceCommand : BaseCommand
    {
        IValraVoApplication mApplication;

        SoundEngine3.SequenceEngine mSequenceEngine;
        Pattern mInPattern;
        Reference mReference;

        TrackArea.TrackAreaHandler mTrackAreaHandler;

        public override object[] ReferenceObjects
        {
            get { return RefereceObject(mInPattern); }
        }

        public RemoveReferenceCommand(IValraVoApplication application, Reference reference)
        {
            mApplication = application;
            mSequenceEngine = application.Core.SoundEngine.Sequencer;
            mTrackAreaHandler = application.Core.TrackAreaManager;
            // mInPattern is taken at construction, so Execute and UnExecute both use the pattern
            // the reference pointed at then.
            mInPattern = reference.ReferencedToPattern;
            mReference = reference;
        }

        protected override void Execute()
        {
            // In both directions the network message goes out before the local change: Remove
            // here, and Add in UnExecute.
            mApplication.Core.Network.UpdateReference(mInPattern, mReference, ReferenceMessage.ReferenceActionEnum.Remove);

            mSequenceEngine.RemoveReference(mInPattern, mReference);

            if (mTrackAreaHandler.Editor.SelectorHandler.IsSelected(mReference))
            {
                mTrackAreaHandler.Editor.SelectorHandler.RemoveSelect(mReference);
            }
        }

        protected override void UnExecute()
        {
            mApplication.Core.Network.UpdateReference(mInPattern, mReference, ReferenceMessage.ReferenceActionEnum.Add);
            mSequenceEngine.AddReference(mInPattern, mReference);
        }


        public override string ToString()
        {
            return "Removed reference.";
        }
    }
}
