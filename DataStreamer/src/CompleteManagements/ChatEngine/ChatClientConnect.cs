/*
 * Chat packet with ID 1 that carries the sender's alias as its only payload field; ChatClient
 * sends it right after the handshake completes.
 */
using DataStreamer.Types;
using System;
using System.Collections.Generic;

namespace DataStreamer.CompleteManagements.ChatEngine
{
    public class ChatClientConnect : DataPackBase
    {
        public static readonly UInt16 ID = 1;

        public TypeString Alias { get; private set; }

        public ChatClientConnect() : base(ID)
        {
            
        }
        protected override void InitializePayload(System.Collections.Generic.List<IBitStreamer> payload)
        {
            payload.Add((Alias = new TypeString()));
        }
    }
}
