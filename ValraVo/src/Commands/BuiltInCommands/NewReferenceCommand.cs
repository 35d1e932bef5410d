/*
 * Replaces one track reference with a reference to a newly created, empty pattern in the same
 * place. The first Execute creates a pattern named "New" and builds a reference that copies the
 * old one's start, length, track and auto-justify flag. It then merges an AddReferenceCommand for
 * the new reference, followed by a RemoveReferenceCommand for the old one. UnExecute itself does
 * no work.
 */
using RaltaTo.Core.Album;
using SoundEngine3.SequenceContent;
using SoundEngine3;
using ValraVo.Network.Messages;

namespace ValraVo.Commands.BuiltInCommands
{
     class NewReferenceCommand : BaseCommand
     {
         IValraVoApplication mApplication;

         Reference mOldReference;
         Reference mNewReference;

         public override object[] ReferenceObjects
         {
             // Both the old and the new pattern are listed, so mNewReference must already be set,
             // which only happens in Execute.
             get { return RefereceObject(mOldReference.ReferencedToPattern, mNewReference.ReferencedToPattern); }
         }

         public NewReferenceCommand(IValraVoApplication application, Reference reference)
         {
             mApplication = application;
             mOldReference = reference;
         }


         protected override void Execute()
         {
             if (mNewReference == null)
             {
                 Pattern pattern = mApplication.Core.ZSController.CreatePattern("New");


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

         protected override void UnExecute()
         {
         }


         public override string ToString()
         {
             return "New reference.";
         }
     }
}
