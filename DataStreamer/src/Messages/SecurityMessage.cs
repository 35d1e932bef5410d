/*
 * Envelope for an encrypted packet: a flag marking the payload as encrypted, followed by the
 * encrypted bytes of another serialized packet. AESServerClient wraps every non-handshake packet
 * in one.
 */
using DataStreamer.Types;
using System;
using System.Collections.Generic;

namespace DataStreamer.Messages
{
    public class SecurityMessage : DataPackBase
    {
        public static readonly UInt16 ID = Int16.MaxValue - 2;

        public TypeBoolean IsCrypted { get; private set; }
        public TypeBinary Binary { get; private set; }

        public SecurityMessage()
            : base(ID)
        {
            
        }

        protected override void InitializePayload(List<IBitStreamer> payload)
        {
            payload.Add((IsCrypted = new TypeBoolean()));
            payload.Add((Binary = new TypeBinary()));
        }
    }
}
