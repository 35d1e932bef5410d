/*
 * Removes a single point from an Event, and on undo puts the same EventPoint object back. The
 * pattern that owns the event is the object the command reports as touched.
 */
using SoundEngine3.SequenceContent;
using RaltaTo.Core.Album;

namespace ValraVo.Commands.BuiltInCommands
{
     public class RemoveEventPointCommand : BaseCommand
     {

         Event mWorkingEvent;
         EventPoint mWorkingEventPoint;



         public override object[] ReferenceObjects
         {
             get { return RefereceObject(mWorkingEvent.OwnerPattern); }
         }

         public RemoveEventPointCommand(Event workingEvent, EventPoint workingEventPoint)
         {
             this.mWorkingEvent = workingEvent;
             this.mWorkingEventPoint = workingEventPoint;
         }


         protected override void Execute()
         {
             // Undo re-adds this same object, so it keeps the values it had when it was removed.
             mWorkingEvent.RemovePoint(mWorkingEventPoint);
         }

         protected override void UnExecute()
         {
             mWorkingEvent.AddPoint(mWorkingEventPoint);
         }

         public override string ToString()
         {
             return "Removed event point.";
         }

     }
}
