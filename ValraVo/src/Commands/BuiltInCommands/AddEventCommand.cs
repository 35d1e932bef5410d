/*
 * Builds an undoable step that puts an animated event for one parameter into a new pattern and
 * places that pattern on the track area. The constructor creates the pattern, the event and a
 * reference up front. Execute and UnExecute then only attach and detach these same objects, so a
 * redo reuses them. Dispose deletes the event and the reference from the sequence engine.
 */
using SoundEngine3;
using SoundEngine3.DspPlugins.Meta;
using SoundEngine3.SequenceContent;
using ValraVo.Commands.BuiltInCommands;

namespace ValraVo.Commands.BuiltInCommands
{
    /// <summary>
    /// An UnDo\ReDo able command.
    /// </summary>
    public class AddEventCommand : BaseCommand
    {
        SequenceEngine mSequenceEngine;
        ParameterProperties mParameter;

        Pattern mInPattern;
        Reference mReference;

        Event mNewEvent;

        /// <summary>
        /// Returns the Event.
        /// </summary>
        public Event Event
        {
            get
            {
                return mNewEvent;
            }
        }

        /// <summary>
        /// The referenced objects.
        /// </summary>
        public override object[] ReferenceObjects
        {
            get
            {
                // The base class keeps the first array it is given, so every later call returns
                // that same array holding this pattern.
                return RefereceObject(mInPattern);
            }
        }

        /// <summary>
        /// Creates a new instance of the AddEventCommand.
        /// </summary>
        /// <remarks>
        /// This object serves as a UndoRedo place.
        /// </remarks>
        public AddEventCommand(InterfaceController interfaceController, SequenceEngine sequenceEngine, ParameterProperties parameter)
        {
            var pattern = interfaceController.CreatePattern("Animated parameter");
            var xevent = sequenceEngine.CreateEvent();

            xevent.CreateTestAnimation();

            mSequenceEngine = sequenceEngine;
            mInPattern = pattern;
            mNewEvent = xevent;

            mParameter = parameter;

            mReference = mSequenceEngine.CreateReference(mInPattern);
            // The reference starts at the cycle start position and goes on the track index
            // GetLastEmptyTrackIndex reports when the command is built, not when it runs.
            mReference.Start = mSequenceEngine.Time.CycleStartPosition;
            mReference.TrackStationIndex = mSequenceEngine.GetLastEmptyTrackIndex();
        }

        /// <inheritdoc/>
        protected override void Execute()
        {
            mNewEvent.AddParameter(mParameter);
            
            mInPattern.AddEvent(mNewEvent);
            mSequenceEngine.AddReference(mInPattern, mReference);
        }

        /// <inheritdoc/>
        protected override void UnExecute()
        {
            // Undo runs in the reverse order of Execute: the reference is detached first, then the
            // event leaves the pattern, and the parameter is removed last.
            mSequenceEngine.RemoveReference(mInPattern, mReference);
            mInPattern.RemoveEvent(mNewEvent);

            mNewEvent.RemoveParameter(mParameter);
        }

        /// <inheritdoc/>
        public override void Dispose()
        {
            mSequenceEngine.DeleteReference(mReference);
            mSequenceEngine.DeleteEvent(mNewEvent);

            base.Dispose();
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            return "Added event.";
        }
    }
}
