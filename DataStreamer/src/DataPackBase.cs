using DataStreamer.Types;
using System.Collections.Generic;

namespace DataStreamer
{
    /// <summary>
    /// A message: its packet ID and the fields (payload) that it sends in the order added.
    /// </summary>
    public abstract class DataPackBase
    {
        /// <summary>
        /// Gets the ID that the packet manager knows this message's type by.
        /// </summary>
        public ushort PacketId { get; private set; }

        internal List<IBitStreamer> Payload { get; private set; }

        /// <summary>
        /// Creates the payload at once, so the fields can be used as soon as the constructor of
        /// the subclass runs.
        /// </summary>
        protected DataPackBase(ushort id)
        {
            this.PacketId = id;
            this.Payload = new List<IBitStreamer>();
            InitializePayload(this.Payload);
        }

        /// <summary>
        /// Adds the fields of the message to the payload; the order is the order on the wire.
        /// </summary>
        protected abstract void InitializePayload(List<IBitStreamer> payload);
    }
}
