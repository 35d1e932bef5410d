/*
 * Wraps one UdpClient per Multicast object. The object acts either as a listener, bound to a port
 * and joined to the group when the address is multicast, or as a sender with a fixed target
 * endpoint. Read blocks for one datagram and passes it to the callback, and Write sends to the
 * stored endpoint. CreateMulticastSender must therefore run before Write, and
 * CreateMulticastListener before Read.
 */
using System;
using System.Net;
using System.Net.Sockets;
using SharpDepend.Datatypes;

namespace SharpDepend.Classes.Sockets
{
    /// <summary>
    /// Hands out UDP multicast senders and listeners on System.Net.Sockets. A group address that
    /// is no multicast address (127.0.0.1, say) is sent to and listened on as plain UDP.
    /// </summary>
    public class MulticastManager : ISocketMulticastManager
    {
        #region Classes.ISocketMulticastManager

        public ISocketMulticast CreateMulticast()
        {
            return new Multicast();
        }

        #endregion

        internal class Multicast : ISocketMulticast
        {
            private UdpClient mClient;
            private IPEndPoint mGroup;

            #region Classes.ISocketMulticast

            public BoolResult CreateMulticastListener(string groupIp, int port)
            {
                try
                {
                    IPAddress group = IPAddress.Parse(groupIp);
                    mClient = new UdpClient();
                    // ReuseAddress is set before Bind so that other sockets on this machine can
                    // bind the same port.
                    mClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                    mClient.Client.Bind(new IPEndPoint(IsMulticast(group) ? IPAddress.Any : group, port));
                    if (IsMulticast(group))
                    {
                        mClient.JoinMulticastGroup(group);
                    }
                    return BoolResult.Succeded;
                }
                catch (Exception e)
                {
                    return new BoolResult(e);
                }
            }

            public void CreateMulticastSender(string groupIp, int port)
            {
                mGroup = new IPEndPoint(IPAddress.Parse(groupIp), port);
                mClient = new UdpClient();
                if (IsMulticast(mGroup.Address))
                {
                    // A TTL of 1 keeps multicast datagrams from passing a router.
                    mClient.Ttl = 1;
                }
            }

            public void Read(MulticastListenerResult result)
            {
                IPEndPoint from = null;
                // Blocks until a datagram arrives; the sender's endpoint is discarded.
                byte[] data = mClient.Receive(ref from);
                result(data);
            }

            public void Write(byte[] data, int length)
            {
                mClient.Send(data, length, mGroup);
            }

            public void Dispose()
            {
                if (mClient != null)
                {
                    mClient.Close();
                }
            }

            #endregion

            private static bool IsMulticast(IPAddress address)
            {
                byte first = address.GetAddressBytes()[0];
                // Addresses whose first byte is 224 to 239, the IPv4 multicast range, count as
                // multicast.
                return first >= 224 && first <= 239;
            }
        }
    }
}
