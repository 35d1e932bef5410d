/*
 * Packet exchanged to set up encryption. Two flags, Accepted and Consumed, track how far the
 * exchange has gone, and the initialization vector travels as a string with 8 bits per character.
 * AESServerClient sends it unencrypted.
 */
using DataStreamer.Types;
using System;
using System.Collections.Generic;

namespace DataStreamer.Messages
{
    public class HandshakeMessage : DataPackBase
    {
        public static readonly UInt16 ID = Int16.MaxValue-1;

        public TypeBoolean Accepted { get; private set; }
        public TypeBoolean Consumed { get; private set; }
        public TypeStringASCII InitializeVector { get; private set; }

        public HandshakeMessage() :
            base(ID)
        {
            
        }

        protected override void InitializePayload(System.Collections.Generic.List<IBitStreamer> payload)
        {
            payload.Add((Accepted = new TypeBoolean()));
            payload.Add((Consumed = new TypeBoolean()));
            payload.Add((InitializeVector = new TypeStringASCII()));
        }
    }
}
