/*
 * Runs the server socket and keeps a locked list of the clients it has accepted. It announces
 * itself on a multicast group from a background thread. Accepted clients pass their received
 * packets on through this object's OnReceivedPacket event. Closing clients are removed from the
 * list and reported to the network core. SendPacket sends one message to every client in the list.
 * Start uses mServer, which OnSocketCreate creates, and Stop only ends the broadcast loop.
 */
using System;
using System.Collections.Generic;
using System.Text;
using DataStreamer;
using DataStreamer.Delegates;
using ValraVo.Network.Messages;
using SoundEngine3.Debug;
using Log = SoundEngine3.Debug.Log;
using static SharpDepend.Manager;
using SharpDepend;
using DataStreamer.Types;
using DataStreamer.Sockets;

namespace ValraVo.Network
{
    /// <summary>
    /// Server that accepts clients and announces itself on the local network.
    /// </summary>
    public class PrireNexServer : PrireNexNetworkBase
    {
        #region Fields & Properties
        private AESServerClient mServer;
        private bool mStarted;
        private ISocketMulticast mMulticast;
        /// <summary>
        /// Every read and write of this list is done while holding a lock on the list itself,
        /// because socket callbacks and SendPacket can run on different threads.
        /// </summary>
        internal List<BaseSocketCommunication> mConnectedClients;

        internal override AESServerClient Socket
        {
            get { return mServer; }
        }

        public event EventOnReceivedPacket OnReceivedPacket;
        #endregion

        #region Constructor
        /// <summary>
        /// Initialize the server.
        /// </summary>
        public PrireNexServer(IValraVoApplication application) : base(application)
        {
            mConnectedClients = new List<BaseSocketCommunication>();
        }

        protected override void OnSocketCreate()
        {
            // The handlers are attached here, before Start, so the first connection events are not
            // missed.
            mServer = new AESServerClient(Manager, SocketMode.Server);
            mServer.OnClientAccepted += new EventOnClientAccepted(mServer_OnClientAccepted);
            mServer.OnConnecting += mServer_OnConnecting;
            mServer.OnClosing += mServer_OnClosing;
            mServer.OnMessage += mServer_OnMessage;
        }
        #endregion

        #region Start, Stop
        /// <summary>
        /// Starts the server socket.
        /// </summary>
        public void Start(string ip, int port)
        {
            // This flag is set before the thread starts, so the broadcast loop runs at least once.
            mStarted = true;
            // Starts the server
            mServer.Start(ip, port);

            // Sending starts only after the server socket has started, so the announced port is
            // the one mServer is actually using.
            mMulticast = SocketMulticastManager.CreateMulticast();
            mMulticast.CreateMulticastSender(Definitions.MulticastGroup, Definitions.MulticastPort);
            ThreadManager.RunThread("PrireNex Server", new Action(MulticastThread));
        }

        /// <summary>
        /// Stops the server socket.
        /// </summary>
        public void Stop()
        {
            // Only clears the flag: the broadcast thread stops after its current sleep, and the
            // server socket is left running.
            mStarted = false;
        }
        #endregion

        private void MulticastThread()
        {
            // Your local network IP address
            string ip = SocketServerManager.LocalIp;

            if (ip != null)
            {
                string songName = "My zs song";

                // The content of the package, in this case as a simple string.
                string content = "RaltaTo:" + ip + ":" + mServer.Port + ":" + songName;

                // Transforms the string into an array of bytes.
                byte[] data = Encoding.UTF8.GetBytes(content);

                // Send the data over the network.
                while (mStarted)
                {
                    // The bytes are encoded once before the loop and reused for every send.
                    mMulticast.Write(data, data.Length);
                    ThreadManager.Sleep(5000);
                }
            }
        }

        #region Server Events
        private void mServer_OnMessage(string message)
        {
            Log.Debug(this, "Message: " + message);
        }

        private void mServer_OnClosing(BaseSocketCommunication obj)
        {
            Log.Debug(this, "Server stopped.");
        }

        private void mServer_OnConnecting()
        {
            Log.Debug(this, "Server starting.");
        }

        private void mServer_OnClientAccepted(BaseSocketCommunication server, BaseSocketCommunication client)
        {
            Log.Debug(this, "Client accepted.");
            // Adding an event to a client's event copies the handlers subscribed to the server at
            // this moment, so handlers added to the server later do not reach clients that are
            // already connected.
            client.OnReceivedPacket += OnReceivedPacket;
            client.OnClosing += client_OnClosing;

            lock (mConnectedClients)
            {
                // A duplicate accept throws inside the lock, after the two handlers above have
                // already been attached.
                if (mConnectedClients.Contains(client))
                {
                    throw new PrireNexHostException("Client already has been accepted.");
                }

                mConnectedClients.Add(client);
            }
        }
        #endregion

        private void client_OnClosing(BaseSocketCommunication client)
        {
            client.OnReceivedPacket -= OnReceivedPacket;

            lock (mConnectedClients)
            {
                // Closing a client that is not in the list throws, but only after its packet
                // handler has already been removed above.
                if (!mConnectedClients.Contains(client))
                {
                    throw new PrireNexHostException("Client already has been closed.");
                }

                mConnectedClients.Remove(client);
                // The network core is notified while the list lock is still held.
                Application.Core.Network.ClientHasDisconnect(client);
            }
        }

        public void SendPacket(PrireNexMessageBase message)
        {
            // The lock is held for the whole loop, so clients cannot be added or removed while a
            // message is being sent.
            lock (mConnectedClients)
            {
                foreach (BaseSocketCommunication c in mConnectedClients)
                {
                    c.SendPacket(message);
                }
            }
        }

        #region Dispose
        /// <summary>
        /// Ends the broadcast loop and releases the multicast sender. mMulticast is null if Start
        /// was never called, and the server socket is not closed here.
        /// </summary>
        public override void Dispose()
        {
            // Stop broadcasting.
            Stop();

            // Allow multicast to close.
            if (mMulticast != null)
                mMulticast.Dispose();
        }
        #endregion
    }
}
