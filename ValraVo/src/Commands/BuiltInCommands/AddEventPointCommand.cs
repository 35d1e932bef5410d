using SoundEngine3.SequenceContent;
using ValraVo.Commands.BuiltInCommands;

namespace ValraVo.Commands.BuiltInCommands
{
    /// <summary>
    /// An UnDo/ReDo able command.
    /// </summary>
    public class AddEventPointCommand : BaseCommand
    {
        Event mInEvent;

        EventPoint mCreatedEventPoint;

        double mTick, mValue;

        /// <summary>
        /// The referenced objects.
        /// </summary>
        public override object[] ReferenceObjects
        {
            get
            {
                // The owner pattern is read on the first query and cached, so later changes of
                // OwnerPattern are not seen.
                return RefereceObject(mInEvent.OwnerPattern);
            }
        }
        /// <summary>
        /// Returns the created event point.
        /// </summary>
        public EventPoint Point { get { return mCreatedEventPoint; } }

        /// <summary>
        /// Creates a new instance of the AddEventPointCommand.
        /// </summary>
        /// <remarks>
        /// This object serves as a UndoRedo place.
        /// </remarks>
        public AddEventPointCommand(Event inEvent, double tick, double value)
        {
            mInEvent = inEvent;

            // The same point instance is added and removed on every redo and undo.
            mCreatedEventPoint = new EventPoint(tick, value);
        }

        /// <summary>
        /// Sets the final tick and value of the created event point.
        /// </summary>
        public void TransformFinished(double tick, double value)
        {
            // Edits the point in place, so a later redo re-adds it with these final values rather
            // than the constructor's.
            mTick = tick;
            mValue = value;

            mCreatedEventPoint.Tick = mTick;
            mCreatedEventPoint.Value = mValue;
        }

        /// <inheritdoc/>
        protected override void Execute()
        {
            mInEvent.AddPoint(mCreatedEventPoint);
        }

        /// <inheritdoc/>
        protected override void UnExecute()
        {
            mInEvent.RemovePoint(mCreatedEventPoint);
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            return "Added event point.";
        }
    }
}
