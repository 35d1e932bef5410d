/*
 * Collects requests to link a source object's event output to an input of a component given by
 * name, storing each request as a holder in a static list.
 */
using System.Collections.Generic;
using ValraVo.Graphics.Components;
using SharpDepend;
using ValraVo.Graphics.GUI;

namespace ValraVo.Graphics.Events
{
    public static class EventProcessor
    {
        public static void Process()
        {

        }

        /// <summary>
        /// Static, so one list is shared by every caller and grows by one entry per Prepeare call;
        /// duplicate requests are all kept.
        /// </summary>
        private static List<PrepeareEventHolder> listToPrepeare = new List<PrepeareEventHolder>();
        public static void Prepeare(BaseObject sourceComponent, string sourceEventOutput, string destinationComponentName, string destinationComponentInput)
        {
            listToPrepeare.Add(new PrepeareEventHolder(sourceComponent, sourceEventOutput, destinationComponentName, destinationComponentInput));
        }

        /// <summary>
        /// Holds the destination as a component name and an input name, not as an object reference.
        /// </summary>
        private struct PrepeareEventHolder
        {
            public BaseObject SourceComponent;
            public string SourceEventOutput;
            public string DestinationComponentName;
            public string DestinationComponentInput;

            public PrepeareEventHolder(BaseObject sourceComponent, string sourceEventOutput, string destinationComponentName, string destinationComponentInput)
            {
                this.SourceComponent = sourceComponent;
                this.SourceEventOutput = sourceEventOutput;
                this.DestinationComponentName = destinationComponentName;
                this.DestinationComponentInput = destinationComponentInput;
            }
        }
    }
}
