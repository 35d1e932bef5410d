/*
 * Creates TCP listeners from a text IP and port, and finds this machine's first usable IPv4
 * address. A server wraps a TcpListener: Start and Stop drive it, and AcceptTcpClient blocks until
 * a connection arrives and then wraps the TcpClient as a ClientManager.Client. Stop may be called
 * from another thread while an accept is blocked. The stopped flag tells that failing accept to
 * return null rather than throw.
 */
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace SharpDepend.Classes.Sockets
{
    /// <summary>
    /// Hands out TCP listeners on System.Net.Sockets; accepted connections are the clients of
    /// <see cref="ClientManager"/>.
    /// </summary>
    public class ServerManager : ISocketServerManager
    {
        #region Classes.ISocketServerManager

        public ISocketServer CreateServer(string ip, int port)
        {
            // IPAddress.Parse throws FormatException on text that is no address, and the listener
            // does not listen until Start is called.
            return new Server(new TcpListener(IPAddress.Parse(ip), port));
        }

        /// <summary>
        /// The first IPv4 address of an interface that is up and is no loopback, or null.
        /// </summary>
        public string LocalIp
        {
            get
            {
                foreach (NetworkInterface network in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (network.OperationalStatus != OperationalStatus.Up || network.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                    {
                        continue;
                    }
                    foreach (UnicastIPAddressInformation address in network.GetIPProperties().UnicastAddresses)
                    {
                        if (address.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            return address.Address.ToString();
                        }
                    }
                }
                return null;
            }
        }

        #endregion

        internal class Server : ISocketServer
        {
            private TcpListener mListener;
            /// <summary>
            /// Volatile because Stop writes it on one thread while the accepting thread reads it.
            /// </summary>
            private volatile bool mStopped;

            public Server(TcpListener listener)
            {
                mListener = listener;
            }

            #region Classes.ISocketServer

            public void Start()
            {
                // Cleared on restart so that accept failures of a running server are thrown again.
                mStopped = false;
                mListener.Start();
            }

            public void Stop()
            {
                // Set before the listener stops, so a thread blocked in AcceptTcpClient already
                // sees it when its call fails.
                mStopped = true;
                mListener.Stop();
            }

            /// <summary>
            /// Returns null once the server has been stopped.
            /// </summary>
            public ISocketClient AcceptTcpClient()
            {
                try
                {
                    return new ClientManager.Client(mListener.AcceptTcpClient());
                }
                catch (SocketException)
                {
                    if (mStopped)
                    {
                        return null;
                    }
                    // A failure while the server is still running goes to the caller unchanged.
                    throw;
                }
                catch (System.ObjectDisposedException)
                {
                    if (mStopped)
                    {
                        return null;
                    }
                    throw;
                }
            }

            #endregion
        }
    }
}
