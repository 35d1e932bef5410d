/*
 * Plain TCP transport for BaseSocketCommunication. In server mode it starts a listener and turns
 * each accepted socket into a new client-mode ServerClient. In client mode it either connects out
 * or, when built around an accepted socket, uses that socket as it is. Each read returns one byte
 * plus everything already available, and any read or write failure is reported as
 * OnDisconnectException.
 */
using SharpDepend;
using static SharpDepend.Manager;
using System;

namespace DataStreamer.Sockets
{
    public class ServerClient : BaseSocketCommunication
    {
        /// <summary>
        /// True when the socket was passed into the constructor, which stops OnCreateClient from
        /// opening a new connection.
        /// </summary>
        private bool mManuallyAddClient;
        protected ISocketServer Server { get; private set; }
        protected ISocketClient Client { get; set; }
        /// <summary>
        /// Any exception from the socket during the check is reported as not connected.
        /// </summary>
        public override bool IsConnected
        {
            get {
                try
                {
                    return this.Client != null && this.Client.IsConnected;
                }
                catch (Exception e) {
                    return false;
                }
            }
        }
        public ServerClient(DataPacketManager packetManager, SocketMode mode) : base(packetManager, mode) { }
        public ServerClient(DataPacketManager packetManager, SocketMode mode, ISocketClient client) : base(packetManager, mode)
        {
            // A server-mode instance listens and cannot also wrap a single socket.
            if (mode == SocketMode.Server && client!=null)
            {
                throw new NotSupportedException("Can not be a server and have a client at the same time. Another client is meaning to get by a server to build a new client.");
            }

            if (client != null)
            {
                this.Client = client;
                this.mManuallyAddClient = true;
            }
        }

        protected override void OnCreateServer()
        {
            this.Server = SocketServerManager.CreateServer(this.IP, this.Port);
            this.Server.Start();
        }

        protected override void OnCreateClient()
        {
            if (Mode == SocketMode.Client)
            {
                if (!this.mManuallyAddClient)
                {
                    this.Client = SocketClientManager.CreateClient();
                    this.Client.Connect(this.IP, this.Port);
                }
            }
        }

        /// <summary>
        /// Accept failures return null instead of throwing.
        /// </summary>
        protected override BaseSocketCommunication OnAcceptRemotes()
        {
            try
            {
                ISocketClient client = this.Server.AcceptTcpClient();
                if (client == null) {
                    return null;
                }
                // The accepted socket is already connected and mManuallyAddClient is set for it,
                // so OnCreateClient does not use this empty address and zero port to connect.
                String ip = "";
                int port = 0;

                ServerClient newServer = new ServerClient(this.PacketManager, SocketMode.Client, client);
                newServer.Start(ip, port);
                return newServer;
            }
            catch (Exception e)
            {
                return null;
            }
        }

        protected override byte[] OnReadMessage(out int length)
        {
            try
            {
                int read = 0;
                // A result of -1 from ReadByte is treated as the end of the connection.
                if (-1 != (read = this.Client.ReadByte()))
                {
                    int available = Client.GetAvailable();

                    // The first byte is stored and the bytes already available are read after it;
                    // for example, with 9 bytes available the buffer is 10 bytes long.
                    byte[] buffer = new byte[available + 1];
                    buffer[0] = (byte)read;
                    Client.Read(buffer, 1, available);
                    length = buffer.Length;

                    return buffer;
                }
                else
                {
                    throw new OnDisconnectException();
                }
            }catch(Exception ex){
                // Every failure, including a normal end of stream, surfaces as
                // OnDisconnectException.
                throw new OnDisconnectException();
            }
        }
        protected override void OnWriteMessage(byte[] data)
        {
            try
            {
                this.Client.Write(data, 0, data.Length);
            }
            catch (Exception ex) {
                throw new OnDisconnectException();
            }
        }
        /// <summary>
        /// A server stops its listener; a client closes its socket if one exists.
        /// </summary>
        protected override void OnDisconnecting()
        {
            switch (this.Mode)
            {
                case SocketMode.Server:
                    this.Server.Stop();
                    break;
                case SocketMode.Client:
                    if (this.Client != null)
                    {
                        this.Client.Close();
                    }
                    break;
            }
        }

        protected override void OnClientClosing()
        {
            if (this.Client != null)
            {
                this.Client.Close();
            }
        }
    }
}
