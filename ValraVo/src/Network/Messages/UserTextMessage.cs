/*
 * Network packet 708 carrying a chat line: the sender's alias and the text, each a string field
 * created in InitializePayload.
 */
using DataStreamer;
using DataStreamer.Types;
using System.Collections.Generic;
namespace ValraVo.Network.Messages
{
    public class UserTextMessage : PrireNexMessageBase
    {
        public TypeString UserAlias { get; private set; }

        public TypeString Text { get; private set; }

        public UserTextMessage()
            : base(708)
        {

        }

        protected override void InitializePayload(List<IBitStreamer> payload)
        {
            payload.Add(UserAlias = new TypeString());
            payload.Add(Text = new TypeString());
        }
    }
}
