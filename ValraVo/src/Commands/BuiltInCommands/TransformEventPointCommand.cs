/*
 * Moves and resizes event points in the event area as one undoable transform, built on the shared
 * transform base. SequenceEventPointState holds each point's position, length and index before and
 * after the change. The constructor turns off index snapping and then checks that all points
 * belong to one Event. That event's owning pattern becomes the command's touched object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SoundEngine3.SequenceContent;
using RaltaTo.Core.Album;

namespace ValraVo.Commands.BuiltInCommands
{
     public struct SequenceEventPointState : ISequenceState
     {
         #region ISequenceState メンバ

         public double OldStart { get; set; }
         public double OldLength { get; set; }
         public double OldIndex { get; set; }

         public double Start { get; set; }
         public double Length { get; set; }
         public double Index { get; set; }

         public double OldIndexHeight { get; set; }
         public double IndexHeight { get; set; }

         public bool HasChanged()
         {
             // Only start, length and index count as a change; IndexHeight is not compared.
             return OldStart != Start || OldLength != Length || OldIndex != Index;
         }

         #endregion
     }

     public class TransformEventPointCommand : BaseTransformCommand<EventPoint, SequenceEventPointState>
     {
         Pattern mFromPattern;

         public override object[] ReferenceObjects
         {
             get { return RefereceObject(mFromPattern); }
         }

         public TransformEventPointCommand(IValraVoApplication application, IEnumerable<EventPoint> references)
             : base(application, application.Core.InstrumentAndEventAreaManagerWrapper.EventAreaManager, references)
         {
             NoIndexSnap = true;
             Init();
         }

         private void Init()
         {
             // With no points, mFromPattern stays null.
             if (this.SequenceObjects.Count > 0)
             {
                 Event e = SequenceObjects[0].Event;
                 for (int i = 1; i < SequenceObjects.Count; i++)
                 {
                     // Throws at the first point whose Event differs from the Event of the point
                     // before it, so every point must share one Event.
                     if (e != SequenceObjects[i].Event)
                         throw new Exception("Transform EventPoints must be from the same Event");
                     else
                         e = SequenceObjects[i].Event;

                 }

                 mFromPattern = SequenceObjects[0].Event.OwnerPattern;
             }
         }

         public override string ToString()
         {
             return "Transformed event point.";
         }
     }
}
