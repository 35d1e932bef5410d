/*
 * Chat packet with three text fields written in the order Message, To, AvailableClients.
 * ChatClient.Send fills Message and To, and for incoming packets of this type only Message is
 * handed to OnGotMessage.
 */
using DataStreamer.Types;
using System;
using System.Collections.Generic;

namespace DataStreamer.CompleteManagements.ChatEngine
{
   public class ChatMessage : DataPackBase
    {
       public static readonly UInt16 ID;

       public TypeString Message { get; private set;}
       public TypeString To { get; private set; }
       public TypeString AvailableClients { get; private set; }

        public ChatMessage()
            : base(ID)
        {

        }

        protected override void InitializePayload(System.Collections.Generic.List<IBitStreamer> payload)
        {
            payload.Add((Message = new TypeString()));
            payload.Add((To = new TypeString()));
            payload.Add((AvailableClients = new TypeString()));
        }
    }
}
