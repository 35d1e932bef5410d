/*
 * Converts messages to bit-packed bytes and back, using a table from packet ID to message type.
 * Serialize sums the BitCount of the header and of each payload field to size one buffer, then
 * writes the magic, the ID and the fields in turn with one shared bit offset. Deserialize reads
 * the same header, rejects a wrong magic or an unknown ID, creates the registered type and lets
 * each of its fields read itself in payload order. Rejected or too-short data raises OnError and
 * yields null instead of an exception.
 */
using DataStreamer.Delegates;
using DataStreamer.Messages;
using DataStreamer.Messages.Collections;
using DataStreamer.Types;
using System;
using System.Collections.Generic;

namespace DataStreamer
{
    /// <summary>
    /// Turns messages into bytes and back: the magic number (32 bits), the packet ID (16 bits),
    /// then the payload fields. Knows the built-in messages; others are registered by ID.
    /// </summary>
    public class DataPacketManager
    {
        /// <summary>
        /// Compared on every read, so only data written by a manager with the same magic is
        /// accepted.
        /// </summary>
        private uint mMagic;
        /// <summary>
        /// Filled with the five built-in types in the constructor; more are added through
        /// RegisterDataPack.
        /// </summary>
        private Dictionary<ushort, Type> mPacketTypes;

        /// <summary>
        /// Raised only from Deserialize; with no handler, rejected data just yields null.
        /// </summary>
        public event EventOnError OnError;

        public DataPacketManager(uint magic)
        {
            this.mMagic = magic;
            this.mPacketTypes = new Dictionary<ushort, Type>();

            // Because the built-ins are registered first, a custom type given one of their IDs
            // makes RegisterDataPack throw.
            RegisterDataPack(typeof(Hartbeat), Hartbeat.ID);
            RegisterDataPack(typeof(HandshakeMessage), HandshakeMessage.ID);
            RegisterDataPack(typeof(SecurityMessage), SecurityMessage.ID);
            RegisterDataPack(typeof(BinaryMessage), BinaryMessage.ID);
            RegisterDataPack(typeof(Node), Node.ID);
        }

        /// <summary>
        /// Lets the manager read messages of the type. Throws if the ID is taken.
        /// </summary>
        public void RegisterDataPack(Type type, ushort id)
        {
            // Checked before Add so the exception names the type that already holds the ID.
            if (this.mPacketTypes.ContainsKey(id))
            {
                throw new ArgumentException("Packet ID " + id + " is already registered for " + this.mPacketTypes[id].Name + ".");
            }
            this.mPacketTypes.Add(id, type);
        }

        public byte[] Serialize(DataPackBase packet)
        {
            TypeUInteger32 magic = new TypeUInteger32();
            TypeUInteger16 id = new TypeUInteger16();
            magic.Value = this.mMagic;
            id.Value = packet.PacketId;

            // The header alone is 32 + 16 = 48 bits.
            int bits = magic.BitCount + id.BitCount;
            foreach (IBitStreamer field in packet.Payload)
            {
                bits += field.BitCount;
            }

            // Rounds up to whole bytes: a header plus one TypeBoolean is 49 bits, so (49 + 7) / 8
            // = 7 bytes, and the last 7 bits stay zero.
            byte[] data = new byte[(bits + 7) / 8];
            int bitOffset = 0;
            // The write order here must match the read order in Deserialize.
            magic.ProcessSerialize(data, ref bitOffset);
            id.ProcessSerialize(data, ref bitOffset);
            foreach (IBitStreamer field in packet.Payload)
            {
                field.ProcessSerialize(data, ref bitOffset);
            }
            return data;
        }

        /// <summary>
        /// Returns the message, or null (and raises OnError) if the data is no known message.
        /// </summary>
        public DataPackBase Deserialize(byte[] data)
        {
            try
            {
                int bitOffset = 0;
                TypeUInteger32 magic = new TypeUInteger32();
                TypeUInteger16 id = new TypeUInteger16();
                magic.ProcessDeserialize(data, ref bitOffset);
                // The magic is checked before the ID is read, so foreign data is rejected on its
                // first 32 bits.
                if (magic.Value != this.mMagic)
                {
                    RaiseError("Wrong magic number " + magic.Value + ".");
                    return null;
                }
                id.ProcessDeserialize(data, ref bitOffset);
                Type type;
                if (!this.mPacketTypes.TryGetValue(id.Value, out type))
                {
                    RaiseError("Packet ID " + id.Value + " is not registered.");
                    return null;
                }

                // The second argument allows a non-public parameterless constructor; the
                // DataPackBase constructor builds Payload, so the fields exist before they are
                // read.
                DataPackBase packet = (DataPackBase)Activator.CreateInstance(type, true);
                // Padding bits and any bytes after the last field are ignored.
                foreach (IBitStreamer field in packet.Payload)
                {
                    field.ProcessDeserialize(data, ref bitOffset);
                }
                return packet;
            }
            catch (IndexOutOfRangeException)
            {
                // Reached when a Bitpack reads past the end of the array, or when TypeBinary finds
                // that its length exceeds the remaining data.
                RaiseError("Packet is shorter than its fields.");
                return null;
            }
        }

        private void RaiseError(string error)
        {
            if (OnError != null)
            {
                OnError(this, error);
            }
        }
    }
}
