/*
 * Chat packet with ID 2 whose single text field holds an error; ChatClient forwards that text to
 * OnGotMessage as if it were a chat message.
 */
using DataStreamer.Types;
using System;
using System.Collections.Generic;

namespace DataStreamer.CompleteManagements.ChatEngine
{
   public class ChatError : DataPackBase
    {
       public static readonly UInt16 ID = 2;
       public TypeString Error { get; private set; }

       public ChatError():base(ID){

       }
        protected override void InitializePayload(System.Collections.Generic.List<IBitStreamer> payload)
        {
            payload.Add((Error = new TypeString()));
        }
    }
}
