/*
 * Puts a blocking TcpClient behind the socket interface. CreateClient returns a new client that is
 * not yet connected. The second constructor wraps a TcpClient that is already connected. All reads
 * and writes go through the client's network stream, and both constructors set 64-byte send and
 * receive buffers.
 */
using System.Net;
using System.Net.Sockets;

namespace SharpDepend.Classes.Sockets
{
    public class ClientManager : ISocketClientManager
    {
        #region Classes.ISocketClientManager

        public ISocketClient CreateClient()
        {
            return new Client();
        }

        #endregion

        internal class Client : ISocketClient
        {
            private TcpClient mClient;

            #region Classes.ISocketClient

            /// <summary>
            /// Connected reflects the state as of the last socket operation, not a live check of
            /// the link.
            /// </summary>
            public bool IsConnected { get { return mClient != null && mClient.Connected; } }

            public Client()
            {
                mClient = new TcpClient();
                mClient.ReceiveBufferSize = 64;
                mClient.SendBufferSize = 64;

            }

            public Client(TcpClient client)
            {
                mClient = client;
                mClient.ReceiveBufferSize = 64;
                mClient.SendBufferSize = 64;
            }

            public void Connect(string ip, int port)
            {
                mClient.Connect(ip, port);
            }

            public void Write(byte[] data, int offset, int length)
            {
                mClient.GetStream().Write(data, offset, length);
            }

            public int GetAvailable()
            {
                // The number of bytes already received and readable without blocking.
                return mClient.Available;
            }

            public int ReadByte()
            {
                // Blocks until a byte arrives, and returns -1 once the remote side has closed.
                return mClient.GetStream().ReadByte();
            }

            public void Read(byte[] data, int offset, int length)
            {
                // Blocks until data arrives and may fill less than the requested length.
                mClient.GetStream().Read(data, offset, length);
            }

            public void Close()
            {
                mClient.Close();
            }

            public string IP
            {
                // RemoteEndPoint is null before a connection exists, so reading this then throws.
                get { return (mClient.Client.RemoteEndPoint as IPEndPoint).Address.ToString(); }
            }

            #endregion
        }
    }
}
