/*
 * Describes one target of an event connection: its name, the object it acts on, and exactly one of
 * a plain callback, a parameter callback or a text command. Each constructor sets one of these
 * three and sets the other two to null. EventConnection checks which field is non-null to decide
 * how to run the input.
 */
using ValraVo.Graphics.Components;

namespace ValraVo.Graphics.Events
{
    public class EventInput
    {
        public string TriggerName;
        public BaseObject TriggerDestination;
        public System.Action MethodTrigger;
        public DelegateTriggerParameters MethodTriggerParameters;
        /// <summary>
        /// Expected in the form #PROP:property:value, the only prefix that EventConnection handles.
        /// </summary>
        public string SyntaxCommand;

        public EventInput(string triggerName, BaseObject triggerOwner, System.Action trigger)
        {
            TriggerName = triggerName;
            TriggerDestination = triggerOwner;

            MethodTrigger = trigger;
            MethodTriggerParameters = null;
            SyntaxCommand = null;
        }

        public EventInput(string triggerName, BaseObject triggerOwner, string syntaxCommand)
        {
            TriggerName = triggerName;
            TriggerDestination = triggerOwner;
            MethodTrigger = null;
            MethodTriggerParameters = null;
            SyntaxCommand = syntaxCommand;
        }

        public EventInput(string triggerName, BaseObject triggerOwner, DelegateTriggerParameters triggerWithParameters)
        {
            TriggerName = triggerName;
            TriggerDestination = triggerOwner;
            MethodTrigger = null;
            MethodTriggerParameters = triggerWithParameters;
            SyntaxCommand = null;
        }
    }
}
