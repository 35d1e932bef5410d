/*
 * Network packet 707 announcing a user's state. It carries the IP, whether the user is idle,
 * connected or disconnected, and the alias that NetworkUser copies.
 */
using DataStreamer;
using DataStreamer.Types;
using System.Collections.Generic;
namespace ValraVo.Network.Messages
{
    public class UserMessage : PrireNexMessageBase
    {
        public TypeIP IP { get; private set; }

        public TypeEnum<UserMessageType> MessageType { get; private set; }

        public TypeString Alias { get; private set; }

        public UserMessage()
            : base(707)
        {

        }

        protected override void InitializePayload(List<IBitStreamer> payload)
        {
            // Properties are null until this method has created them.
            payload.Add(IP = new TypeIP());
            payload.Add(MessageType = new TypeEnum<UserMessageType>());
            payload.Add(Alias = new TypeString());
        }

        public enum UserMessageType
        {
            Idle,
            Connected,
            Disconnected,
        }
    }
}
