/*
 * Creates, clones, transforms and removes automation points in the first event of the selected
 * pattern, for the event area. Before creating a point, it checks that a pattern is selected and
 * that the pattern has at least one event. If either check fails, it shows an error dialog and
 * returns null. Otherwise the controller creates the point in event 0 at the given position.
 * Transform commands are built as TransformEventPointCommand over the given points.
 */
using ValraVo.Commands;
using ValraVo.Commands.BuiltInCommands;
using SharpDepend;
using static SharpDepend.Manager;
using SoundEngine3.SequenceContent;
using System;
using System.Collections.Generic;

namespace ValraVo.TrackArea
{
    ///<summary>Manages spacial transformation of all objects of area</summary>
    public class EventAreaEditor : BaseSequencerEditor<EventAreaArgs, EventPoint, SequenceEventPointState>
    {
        /// <summary>
        /// The same handler that the base constructor receives, stored under its concrete type so
        /// SelectedPattern can be read.
        /// </summary>
        private EventAreaHandler mEventAreaHandler;

        public EventAreaEditor(EventAreaHandler eventAreaHandler, double sequenceObjectHeight)
            : base(eventAreaHandler, sequenceObjectHeight)
        {
            mEventAreaHandler = eventAreaHandler;
            UseNoYSnap = true;
        }

        protected override EventPoint OnCreatedObject(double x, double y)
        {
            String message = null;

            // The checks are nested so that Events is read only after SelectedPattern is known to
            // be non-null.
            if (mEventAreaHandler.SelectedPattern == null)
            {
                message = "You must have a pattern selected to edit parameter automation.";
            }
            else
                if (mEventAreaHandler.SelectedPattern.Events.Count == 0)
                {
                    message = "You must have a pattern with a connected parameter automation.";
                }

            // Either failure shows one error dialog and returns null, so no point is created.
            if (message != null)
            {
                DialogManager.Show(message, "Parameter Automation", DialogIcon.Error);

                return null;
            }



            // New points always go into the first event, the same event the handler counts and
            // renders.
            Event theEvent = mEventAreaHandler.SelectedPattern.Events[0];

            return Application.Core.ZSController.CreateEventPoint(theEvent, x, y);
        }

        protected override BaseTransformCommand<EventPoint, SequenceEventPointState> OnCreatedTransforCommandObject(IEnumerable<EventPoint> objects)
        {
            return new TransformEventPointCommand(Application, objects);
        }

        /// <summary>
        /// Each clone goes into the same event as its original; AddPoint moves it to the next free
        /// tick. All clones are one undo step.
        /// </summary>
        protected override IEnumerable<EventPoint> OnCloned(IEnumerable<EventPoint> objects)
        {
            List<EventPoint> clones = new List<EventPoint>();
            EmptyCommand command = new EmptyCommand("Cloned event points.");
            foreach (EventPoint point in objects)
            {
                // Each clone copies the original's event, tick and value.
                AddEventPointCommand addCommand = new AddEventPointCommand(point.Event, point.Tick, point.Value);
                command.Merge(addCommand);
                clones.Add(addCommand.Point);
            }
            // The clones list is filled from each command's Point before anything runs; the merged
            // command is then run and recorded once.
            Application.Core.UndoRedo.AddAndRunCommand(command);
            return clones;
        }

        protected override void OnInitialized()
        {
        }

        protected override void OnRemovedObject(EventPoint obj)
        {
            // Removes every currently selected point through the controller, not just obj.
            Application.Core.ZSController.RemoveEventPoints(SelectorHandler.SelectedObjects);
        }
        
    }
}
