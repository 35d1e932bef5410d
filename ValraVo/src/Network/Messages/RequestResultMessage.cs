/*
 * Network packet 706, used both to ask for something and to answer it. Message tells a request
 * from a result, Request names what is asked, and RequestParameter and Result carry string data.
 */
using DataStreamer;
using DataStreamer.Types;
using System.Collections.Generic;
namespace ValraVo.Network.Messages
{
    public class RequestResultMessage : PrireNexMessageBase
    {
        public TypeEnum<MessageType> Message { get; private set; }

        public TypeEnum<RequestType> Request { get; private set; }

        public TypeString RequestParameter { get; private set; }

        public TypeString Result { get; private set; }

        public RequestResultMessage()
            : base(706)
        {

        }

        protected override void InitializePayload(List<IBitStreamer> payload)
        {
            // Properties are created inside the Add calls and are null until this runs.
            payload.Add(Message = new TypeEnum<MessageType>());
            payload.Add(Request = new TypeEnum<RequestType>());
            payload.Add(RequestParameter = new TypeString());
            payload.Add(Result = new TypeString());
        }

        public enum MessageType
        {
            Request,
            Result,
        }

        public enum RequestType
        {
            ClientStartup,
            GetCurrentUsers,
        }
    }
}
