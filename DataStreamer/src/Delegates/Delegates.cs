/*
 * Event signatures shared by the socket layer and the packet manager: accepted connections,
 * finished handshakes, manager errors and notices, and received packets together with the
 * connection that delivered them.
 */
namespace DataStreamer.Delegates
{
    public delegate void EventOnClientAccepted(BaseSocketCommunication server, BaseSocketCommunication client);
    public delegate void EventOnClientHandshakedDone(BaseSocketCommunication client);
    public delegate void EventOnError(DataPacketManager sender, string error);
    public delegate void EventOnNotice(DataPacketManager sender, string error);
    public delegate void EventOnReceivedPacket(BaseSocketCommunication client, DataPackBase packet);
}
