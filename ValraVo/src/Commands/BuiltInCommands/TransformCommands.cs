using SoundEngine3.SequenceContent;
using System;
using System.Collections.Generic;
using System.Linq;
using ValraVo.TrackArea;

namespace ValraVo.Commands.BuiltInCommands
{
    /// <summary>
    /// A struct, so reading it from States yields a copy; every change must be written back into
    /// the list.
    /// </summary>
    public struct BasicSequenceState : ISequenceState
    {
        #region "OldState"
        /// <inheritdoc/>
        public double OldStart { get; set; }

        /// <inheritdoc/>
        public double OldLength { get; set; }

        /// <inheritdoc/>
        public double OldIndex { get; set; }

        /// <inheritdoc/>
        public double OldIndexHeight { get; set; }
        #endregion

        #region "NewState"

        /// <inheritdoc/>
        public double Start { get; set; }

        /// <inheritdoc/>
        public double Length { get; set; }

        /// <inheritdoc/>
        public double Index { get; set; }

        /// <inheritdoc/>
        public double IndexHeight { get; set; }

        /// <inheritdoc/>
        public bool HasChanged()
        {
            // Exact floating point comparison. Any difference in start, length, index or height
            // counts as a change.
            return OldStart != Start ||
                   OldLength != Length ||
                   OldIndex != Index ||
                   OldIndexHeight != IndexHeight;
        }
        #endregion
    }

    /// <summary>
    /// Preforms transform operations on a index based collection.
    /// </summary>
    public abstract class BaseTransformCommand<TSequenceType, TState> :
        BaseCommand
        where TSequenceType : ITransformSequenceObject
        where TState : struct, ISequenceState
    {
        /// <summary>
        /// All the sequence objects that are being transformed.
        /// </summary>
        List<TSequenceType> mSequenceObjects;

        /// <summary>
        /// True if the transform is considered finished.
        /// </summary>
        bool mTransformedFinished;

        /// <summary>
        /// The base area.
        /// </summary>
        IBaseAreaInterface mBaseArea;

        /// <summary>
        /// Additional to the sequence position.
        /// </summary>
        protected double mAdd, mAddLength;

        /// <summary>
        /// The application.
        /// </summary>
        protected IValraVoApplication Application { get; private set; }

        /// <summary>
        /// The new state of all sequence objects.
        /// </summary>
        protected List<TState> States { get; private set; }

        /// <summary>
        /// When we set a new index position we have to make
        /// sure it is within range of the output surface.
        /// </summary>
        public bool NoIndexSnap { get; set; }

        /// <summary>
        /// True if the command is valid.
        /// </summary>
        public virtual bool IsValid { get { return true; } }

        /// <summary>
        /// Creates a new instance.
        /// </summary>
        /// <param name="context">The application.</param>
        /// <param name="baseArea">The area the sequence objects are shown in.</param>
        /// <param name="sequenceObjects">The sequence objects to transform.</param>
        public BaseTransformCommand(IValraVoApplication context,
            IBaseAreaInterface baseArea,
            IEnumerable<TSequenceType> sequenceObjects)
        {
            Application = context;
            // Copied so that later changes to the caller's collection cannot shift the objects out
            // of line with States.
            mSequenceObjects = new List<TSequenceType>(sequenceObjects);
            mTransformedFinished = false;
            mBaseArea = baseArea;

            States = new List<TState>();


            // States[i] belongs to mSequenceObjects[i]. The sequence is enumerated a second time
            // here, so it must yield the same items in the same order.
            foreach (var item in sequenceObjects)
            {
                TState state = new TState();

                // Both halves read the current values, so every state starts unchanged and
                // HasChanged stays false until FinishTransform reads the object again.
                OnSetNewState(ref state, item);
                OnSetOldState(ref state, item);

                States.Add(state);
            }
        }

        /// <summary>
        /// Sets the state.
        /// </summary>
        /// <param name="state">The state to set.</param>
        /// <param name="sequenceObject">The sequence object to read from.</param>
        protected virtual void OnSetNewState(ref TState state, TSequenceType sequenceObject)
        {
            state.Start = sequenceObject.Start;
            state.Length = sequenceObject.DisplayLength;
            // Index and height go through GetInRangeY; start and length are stored as read.
            state.Index = mBaseArea.GetInRangeY(sequenceObject.HeightPosition);
            state.IndexHeight = mBaseArea.GetInRangeY(sequenceObject.DisplayHeight);
        }

        /// <summary>
        /// Sets the old state.
        /// </summary>
        /// <param name="state">The state to set.</param>
        /// <param name="sequenceObject">The sequence object to read from.</param>
        protected virtual void OnSetOldState(ref TState state, TSequenceType sequenceObject)
        {
            state.OldStart = sequenceObject.Start;
            state.OldLength = sequenceObject.DisplayLength;
            state.OldIndex = mBaseArea.GetInRangeY(sequenceObject.HeightPosition);
            state.OldIndexHeight = mBaseArea.GetInRangeY(sequenceObject.DisplayHeight);
        }

        /// <summary>
        /// Sets the sequence with the new state.
        /// </summary>
        /// <param name="sequenceObject">The sequence object to update.</param>
        /// <param name="state">The state to apply.</param>
        protected virtual void OnSetNewSequenceObject(TSequenceType sequenceObject, ref TState state)
        {
            sequenceObject.Start = state.Start;
            sequenceObject.HeightPosition = state.Index;

            sequenceObject.DisplayLength = state.Length;
            sequenceObject.DisplayHeight = state.IndexHeight;
        }

        /// <summary>
        /// Sets the sequence with the old state.
        /// </summary>
        /// <param name="sequenceObject">The sequence object to update.</param>
        /// <param name="state">The state to apply.</param>
        protected virtual void OnSetOldSequenceObject(TSequenceType sequenceObject, ref TState state)
        {
            sequenceObject.Start = state.OldStart;
            sequenceObject.HeightPosition = state.OldIndex;

            sequenceObject.DisplayLength = state.OldLength;
            sequenceObject.DisplayHeight = state.OldIndexHeight;
        }
        
        /// <summary>
        /// Set the start position.
        /// </summary>
        /// <param name="ppq">The start position.</param>
        /// <param name="relatedTo">The sequence object the transform action is related to.</param>
        public void SetStart(double ppq, TSequenceType relatedTo)
        {
            // Offset of the related object from the given position. Example: relatedTo.Start 480
            // and ppq 400 give mAdd 80, which DeltaMove and DeltaMoveLeft add to every start.
            mAdd = relatedTo.Start - ppq;

            if (SubCommands != null)
            {
                foreach (var command in SubCommands)
                {
                    var baseTransform = command as BaseTransformCommand<TSequenceType, TState>;
                    if (baseTransform != null)
                        baseTransform.SetStart(ppq, relatedTo);
                }
            }
        }

        /// <summary>
        /// Sets the length offset.
        /// </summary>
        public void SetOffsetLength(double ppq)
        {
            // Added on top of each delta in DeltaMoveRight. Merged transforms get the same value.
            mAddLength = ppq;

            if (SubCommands != null)
            {
                foreach (var command in SubCommands)
                {
                    var baseTransform = command as BaseTransformCommand<TSequenceType, TState>;
                    if (baseTransform != null)
                        baseTransform.SetOffsetLength(ppq);
                }
            }
        }

        /// <summary>
        /// Finishes the transfomation action.
        /// </summary>
        public bool FinishTransform()
        {
            // Only one finish per command is allowed; a second call throws.
            if (mTransformedFinished)
            {
                throw new PrireNexHostException("FinishedTransform has been called.");
            }
            mTransformedFinished = true;

            //copy current state into NEW state.
            //will be used until undo operation.
            bool isAllTheSame = false;

            // isAllTheSame ends true when any object here, or in a merged transform, differs from
            // its old state. That value is what FinishTransform returns.
            int currentSequenceObject = 0;
            foreach (var sequenceObject in mSequenceObjects)
            {
                var state = States[currentSequenceObject];

                // The new state is read back from the live object, so the minimum sizes the Delta
                // methods apply to the object are what gets recorded.
                OnSetNewState(ref state, sequenceObject);

                if(!isAllTheSame)
                {
                    if (state.HasChanged())
                    { 
                        isAllTheSame = true;
                    }
                }

                States[currentSequenceObject++] = state;
            }

            // Merged transforms are finished through this call. Finishing one of them directly
            // beforehand makes this call throw.
            if (SubCommands != null)
            {
                foreach (var command in SubCommands)
                {
                    var baseTransform = command as BaseTransformCommand<TSequenceType, TState>;
                    if (baseTransform != null)
                        if (baseTransform.FinishTransform())
                        {
                            isAllTheSame = true;
                        }
                }
            }

            return isAllTheSame;
        }

        /// <summary>
        /// Performs the transaform.
        /// </summary>
        protected override void Execute()
        {
            // Applies the recorded new state. Overrides may alter the state through ref, so it is
            // written back.
            int currentSequenceObject = 0;
            foreach (var sequenceObject in mSequenceObjects)
            {
                var state = States[currentSequenceObject];
                OnSetNewSequenceObject(sequenceObject, ref state);
                
                States[currentSequenceObject++] = state;
            }
        }

        /// <summary>
        /// Restores the sequence objects to their old state.
        /// </summary>
        protected override void UnExecute()
        {
            // Restores the old values captured in the constructor.
            int currentSequenceObject = 0;
            foreach (var sequenceObject in mSequenceObjects)
            {
                var state = States[currentSequenceObject];

                OnSetOldSequenceObject(sequenceObject, ref state);

                States[currentSequenceObject++] = state;
            }
        }

        /// <summary>
        /// Moves the sequence objects in time and index.
        /// </summary>
        /// <param name="deltaTick">The time offset.</param>
        /// <param name="deltaTrackIndex">The index offset.</param>
        public virtual void DeltaMove(double deltaTick, double deltaTrackIndex)
        {
            int currentSequenceObject = 0;
            foreach (var sequenceObject in mSequenceObjects)
            {
                var state = States[currentSequenceObject];

                // Start is always offset from the old start, not the current one, so repeated
                // calls with a growing delta do not accumulate. Example: OldStart 100, deltaTick
                // 30 and mAdd 0 give 130.
                state.Start = (state.OldStart) + deltaTick + mAdd;
                state.Index = (state.OldIndex) + deltaTrackIndex;

                sequenceObject.Start = state.Start;
                if (NoIndexSnap)
                {
                    // The fractional index is kept; only GetInRangeY is applied.
                    double values = state.OldIndex + deltaTrackIndex;
                    values = mBaseArea.GetInRangeY(values);
                    state.Index = values;
                }
                else
                {
                    // Each part is truncated on its own before adding. Example: OldIndex 2.7 and
                    // delta 1.6 give 2 + 1 = 3.
                    int values = (int)state.OldIndex + (int)deltaTrackIndex;
                    values = (int)mBaseArea.GetInRangeY(values);
                    state.Index = values;
                }

                sequenceObject.HeightPosition = state.Index;

                States[currentSequenceObject++] = state;
            }

            // Merged transforms get the same deltas and apply them to their own objects.
            if (SubCommands != null)
            {
                foreach (var command in SubCommands)
                {
                    var baseTransform = command as BaseTransformCommand<TSequenceType, TState>;
                    if (baseTransform != null)
                        baseTransform.DeltaMove(deltaTick, deltaTrackIndex);
                }
            }
        }

        /// <summary>
        /// Moves the start of the sequence objects while keeping their end.
        /// </summary>
        /// <param name="deltaTick">The time offset.</param>
        public virtual void DeltaMoveLeft(double deltaTick)
        {
            int currentSequenceObject = 0;
            foreach (var sequenceObject in mSequenceObjects)
            {
                var state = States[currentSequenceObject];

                // The old end stays fixed while the start moves. Example: OldStart 100, OldLength
                // 50 and deltaTick 20 give start 120 and length 30; deltaTick 60 would give -10,
                // raised to 1.
                double end = state.OldStart + state.OldLength;

                state.Start = (state.OldStart) + deltaTick + mAdd;

                sequenceObject.Start = state.Start;

                sequenceObject.DisplayLength = end - state.Start;

                // state.Length is not updated here. FinishTransform takes the length from the
                // object.
                if (sequenceObject.DisplayLength < 1)
                    sequenceObject.DisplayLength = 1;

                States[currentSequenceObject++] = state;
            }

            if (SubCommands != null)
            {
                foreach (var command in SubCommands)
                {
                    var baseTransform = command as BaseTransformCommand<TSequenceType, TState>;
                    if (baseTransform != null)
                        baseTransform.DeltaMoveLeft(deltaTick);
                }
            }
        }

        /// <summary>
        /// Changes the length of the sequence objects.
        /// </summary>
        /// <param name="deltaTick">The length offset.</param>
        public virtual void DeltaMoveRight(double deltaTick)
        {
            int currentSequenceObject = 0;
            foreach (var sequenceObject in mSequenceObjects)
            {
                var state = States[currentSequenceObject];

                // Example: OldLength 50, deltaTick 10 and mAddLength 5 give 65.
                state.Length = (state.OldLength) + deltaTick + mAddLength;

                sequenceObject.DisplayLength = state.Length;

                // Clamped on the object only. state.Length keeps the raw value until
                // FinishTransform rereads the object.
                if (sequenceObject.DisplayLength < 1)
                    sequenceObject.DisplayLength = 1;

                States[currentSequenceObject++] = state;
            }

            if (SubCommands != null)
            {
                foreach (var command in SubCommands)
                {
                    var baseTransform = command as BaseTransformCommand<TSequenceType, TState>;
                    if (baseTransform != null)
                        baseTransform.DeltaMoveRight(deltaTick);
                }
            }
        }

        /// <summary>
        /// Changes the height of the sequence objects.
        /// </summary>
        /// <param name="deltaTick">The height offset.</param>
        public virtual void DeltaMoveUpDown(double deltaTick)
        {
            int currentSequenceObject = 0;
            foreach (var sequenceObject in mSequenceObjects)
            {
                var state = States[currentSequenceObject];

                if (NoIndexSnap)
                {
                    state.IndexHeight = state.OldIndexHeight + deltaTick;
                }
                else
                {
                    // Truncates both parts separately, as in DeltaMove.
                    state.IndexHeight = ((int)state.OldIndexHeight) + (int)deltaTick;
                }


                sequenceObject.DisplayHeight = state.IndexHeight;

                // Height is kept at least 1 on the object only, and FinishTransform records that
                // value.
                if (sequenceObject.DisplayHeight < 1)
                    sequenceObject.DisplayHeight = 1;

                States[currentSequenceObject++] = state;
            }

            if (SubCommands != null)
            {
                foreach (var command in SubCommands)
                {
                    var baseTransform = command as BaseTransformCommand<TSequenceType, TState>;
                    if (baseTransform != null)
                        baseTransform.DeltaMoveUpDown(deltaTick);
                }
            }
        }

        /// <summary>
        /// Returns all the sequence objects.
        /// </summary>
        public IList<TSequenceType> SequenceObjects { get { return mSequenceObjects; } }
    }
}
