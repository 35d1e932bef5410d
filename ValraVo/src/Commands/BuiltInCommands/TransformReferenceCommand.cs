/*
 * Moves and resizes references on the track area, carrying the auto-justify flag alongside the
 * position data that the shared transform base keeps. The four On... overrides add that flag
 * whenever the base stores or restores state. Execute and UnExecute also send a Transform network
 * update per reference. DeltaMoveLeft and DeltaMoveRight resize during a drag, starting from the
 * stored old values, and pass the same delta on to any sub-commands that are also reference
 * transforms.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SoundEngine3.SequenceContent;
using RaltaTo.Core.Album;
using ValraVo.Network.Messages;

namespace ValraVo.Commands.BuiltInCommands
{
     public struct SequenceReferenceState : ISequenceState
     {
         #region ISequenceState メンバ

         public double OldStart { get; set; }
         public double OldLength { get; set; }
         public double OldIndex { get; set; }
         public bool OldAutoJustify { get; set; }

         public double Start { get; set; }
         public double Length { get; set; }
         public double Index { get; set; }
         public bool AutoJustify { get; set; }

         public double OldIndexHeight { get; set; }
         public double IndexHeight { get; set; }

         public bool HasChanged()
         {
             // AutoJustify and IndexHeight do not count as a change here.
             return OldStart != Start || OldLength != Length || OldIndex != Index;
         }

         #endregion
     }

     public partial class TransformReferenceCommand : BaseTransformCommand<Reference, SequenceReferenceState>
     {
         #region New structure
         /// <summary>
         /// Holds the last delta applied, so a repeated drag update with the same value skips the
         /// resize. It starts at 0, so a first call with a delta of 0 is skipped as well.
         /// </summary>
         private double mLastDeltaTick;

         private bool mSeparation;
         private IEnumerable<Reference> mReferences;

         public override object[] ReferenceObjects
         {
             get {
                List<object> objs = new List<object>();
                // One pattern is added per reference, so references that share a pattern produce
                // duplicates.
                foreach (Reference r in this.SequenceObjects)
                    objs.Add(r.ReferencedToPattern);
                return objs.ToArray();
             }
         }

         public override bool IsValid
         {
             get
             {
                 // A single reference without a pattern makes the whole command invalid.
                 foreach (Reference r in mReferences)
                     if (r.ReferencedToPattern == null)
                         return false;

                 return true;
             }
         }

         /// <summary>
         /// The references are transformed on the track area.
         /// </summary>
         public TransformReferenceCommand(IValraVoApplication application, IEnumerable<Reference> references, bool separation)
             : base(application, application.Core.TrackAreaManager, references)
         {
             // The two-argument constructor passes true here.
             mSeparation = separation;
             mReferences = references;
         }

         public TransformReferenceCommand(IValraVoApplication application, IEnumerable<Reference> references) :
             this(application, references, true)
         {
         }

         /// <summary>
         /// These four overrides add AutoJustify to the base's save and restore, and each one calls
         /// the base after its own line.
         /// </summary>
         protected override void OnSetNewSequenceObject(Reference reference, ref SequenceReferenceState state)
         {
             reference.AutoJustifyLength = state.AutoJustify;
             base.OnSetNewSequenceObject(reference, ref state);
         }

         protected override void OnSetOldSequenceObject(Reference reference, ref SequenceReferenceState state)
         {
             reference.AutoJustifyLength = state.OldAutoJustify;
             base.OnSetOldSequenceObject(reference, ref state);
         }

         protected override void OnSetNewState(ref SequenceReferenceState state, Reference reference)
         {
             state.AutoJustify = reference.AutoJustifyLength;
             base.OnSetNewState(ref state, reference);
         }

         protected override void OnSetOldState(ref SequenceReferenceState state, Reference reference)
         {
             state.OldAutoJustify = reference.AutoJustifyLength;
             base.OnSetOldState(ref state, reference);
         }

         protected override void Execute()
         {
             base.Execute();
             foreach (Reference r in this.SequenceObjects)
             {
                 Application.Core.Network.UpdateReference(r.ReferencedToPattern, r, ReferenceMessage.ReferenceActionEnum.Transform);
             }
         }

         protected override void UnExecute()
         {
             base.UnExecute();
             foreach (Reference r in this.SequenceObjects)
             {
                 Application.Core.Network.UpdateReference(r.ReferencedToPattern, r, ReferenceMessage.ReferenceActionEnum.Transform);
             }
         }

         /// <summary>
         /// Left-edge drag: the start moves while the end stays where it was at the start of the
         /// drag.
         /// </summary>
         public override void DeltaMoveLeft(double deltaTick)
         {
             if (mLastDeltaTick != deltaTick)
             {
                 int i = 0;
                 foreach (Reference reference in this.SequenceObjects)
                 {
                     // Auto-justify is switched off for each dragged reference. Undo restores the
                     // old flag through OnSetOldSequenceObject.
                     reference.AutoJustifyLength = false;
                     SequenceReferenceState state = States[i];

                     // The end comes from the old values, not the current ones, so every call
                     // works from the position at the start of the drag.
                     double storeEndTick = state.OldStart + state.OldLength;

                     // Example: OldStart 100, OldLength 50, delta 20 and mAdd 0 give start 120 and
                     // length 30. A delta of 60 would give length -10, which the check below
                     // raises to 1.
                     state.Start = state.OldStart + deltaTick + mAdd;

                     reference.Start = state.Start;
                     reference.Length = storeEndTick - state.Start;

                     // Lengths under 1 are set to 1 on the reference.
                     if (reference.Length < 1)
                         reference.Length = 1;
                     States[i++] = state;
                 }
             }
             mLastDeltaTick = deltaTick;
             // Sub-commands receive every call, including one that was skipped here because the
             // delta repeated.
             ForeachCommand(sub => sub.DeltaMoveLeft(deltaTick));
         }

         public override void DeltaMoveRight(double deltaTick)
         {
             if (mLastDeltaTick != deltaTick)
             {
                 int i = 0;

                 foreach (Reference reference in this.SequenceObjects)
                 {
                     reference.AutoJustifyLength = false;
                     SequenceReferenceState state = States[i];

                     // Example: OldLength 50, delta 10 and mAddLength 0 give length 60; the start
                     // is not touched.
                     state.Length = state.OldLength + deltaTick + mAddLength;

                     reference.Length = state.Length;

                     if (reference.Length < 1)
                         reference.Length = 1;

                     States[i++] = state;
                 }

                 // Unlike DeltaMoveLeft, mLastDeltaTick is only written when the delta changed.
                 // The stored value ends up the same either way.
                 mLastDeltaTick = deltaTick;
             }
             ForeachCommand(sub => sub.DeltaMoveRight(deltaTick));
         }

         private void ForeachCommand(Action<TransformReferenceCommand> action)
         {
             // Only sub-commands that are TransformReferenceCommand receive the action; all others
             // are skipped.
             if (SubCommands != null)
             {
                 foreach (ICommand command in SubCommands)
                 {
                     TransformReferenceCommand transformCommand = command as TransformReferenceCommand;
                     if (transformCommand != null)
                     {
                         action(transformCommand);
                     }
                 }
             }
         }

         #endregion
         public override string ToString()
         {
            return "Transformed reference.";
         }
    }
}
