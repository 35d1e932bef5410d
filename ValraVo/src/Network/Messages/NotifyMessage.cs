/*
 * Defines message type 709, which carries a notification kind (IsAlive or DisconnectMe) and a
 * string parameter. InitializePayload creates both properties and adds them to the payload list,
 * kind first.
 */
using System.Collections.Generic;
using DataStreamer;
using DataStreamer.Types;

namespace ValraVo.Network.Messages
{
    public class NotifyMessage : PrireNexMessageBase
    {
        public enum NotifyType
        {
            IsAlive,
            DisconnectMe
        }

        public TypeEnum<NotifyType> Notify { get; private set; }
        public TypeString NotifyParameter { get; private set; }
        
        public NotifyMessage()
            : base(709)
        { }

        protected override void InitializePayload(List<IBitStreamer> payload)
        {
            payload.Add(Notify = new TypeEnum<NotifyType>());
            payload.Add(NotifyParameter = new TypeString());
        }
    }
}
