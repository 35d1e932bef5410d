/*
 * Creates multicast sockets that are then set up as a listener or a sender.
 */
namespace SharpDepend
{
    public interface ISocketMulticastManager
    {
        ISocketMulticast CreateMulticast();
    }
}
