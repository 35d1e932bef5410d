/*
 * Sends one event to a list of inputs. Each input holds a plain callback, a callback that takes a
 * parameter, or a text command. Trigger() runs the plain callbacks and the #PROP commands, while
 * Trigger(object) runs only the callbacks that take a parameter. The list is an array that is
 * replaced as a whole on each add or remove, so code holding the old array does not see the
 * change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValraVo.Graphics.Components;
using SharpDepend;

namespace ValraVo.Graphics.Events
{
    public class EventConnection
    {
        /// <summary>
        /// Starts with one slot, and every constructor fills it.
        /// </summary>
        public EventInput[] TriggerData = new EventInput[1];

        public EventConnection(Action trigger, string triggerName, BaseObject triggerDestination)
        {
            TriggerData[0] = new EventInput(triggerName, triggerDestination, trigger);
        }

        public EventConnection(DelegateTriggerParameters trigger, string triggerName, BaseObject triggerDestination)
        {
            TriggerData[0] = new EventInput(triggerName, triggerDestination, trigger);
        }

        public EventConnection(string syntaxCommand, string triggerName, BaseObject triggerOwner)
        {
            TriggerData[0] = new EventInput(triggerName, triggerOwner, syntaxCommand);
        }

        public void Trigger()
        {
            for (int i = 0; i < TriggerData.Length; i++)
            {
                // An input that holds only a parameter callback fails both branches and is logged
                // as an error here.
                if (TriggerData[i].MethodTrigger != null)
                    TriggerData[i].MethodTrigger();
                else if (TriggerData[i].SyntaxCommand != null)
                {
                    // A command such as #PROP:Text:Hello sets property Text to Hello on the
                    // destination. Only the third segment is used as the value, so #PROP:Url:a:b
                    // passes just a.
                    string[] split = TriggerData[i].SyntaxCommand.Split(new char[] { ':' });

                    if (split[0].Equals("#PROP"))
                    {
                        // [1] - Propertyname
                        // [2] - Value
                        TriggerData[i].TriggerDestination.SetProperty(split[1], split[2]);
                    }
                    else
                    {
                        Log.Warning(this, "Unsupported SyntaxCommand on event: " + TriggerData[i].SyntaxCommand);
                    }
                }
                else
                    Log.Error(this, "Event can not trigger '" + TriggerData[i].TriggerName + "'");
            }
        }

        public void Trigger(object parameters)
        {
            for (int i = 0; i < TriggerData.Length; i++)
            {
                if (TriggerData[i].MethodTriggerParameters != null)
                    TriggerData[i].MethodTriggerParameters.Invoke(parameters);
            }
        }

        public void AddTrigger(EventInput connection)
        {
            EventInput[] newArray = new EventInput[TriggerData.Length + 1];

            for (int i = 0; i < TriggerData.Length; i++)
                newArray[i] = TriggerData[i];

            newArray[TriggerData.Length] = connection;

            TriggerData = newArray;
            GC.Collect();
        }

        public void RemoveTrigger(EventInput eventInput)
        {
            List<EventInput> newArray = new List<EventInput>();

            // Walks from the end, so the entries that remain come out in reverse order. EventInput
            // does not override Equals, so this is reference equality, and every entry that
            // matches is removed.
            for (int i = TriggerData.Length - 1; i > -1; i--)
                if (!TriggerData[i].Equals(eventInput))
                    newArray.Add(TriggerData[i]);

            TriggerData = newArray.ToArray();
        }
    }
}
