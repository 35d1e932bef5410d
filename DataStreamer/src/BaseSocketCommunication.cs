using DataStreamer.Delegates;
using System;
using System.Collections.Generic;
using System.Threading;
using static SharpDepend.Manager;

namespace DataStreamer
{
    /// <summary>
    /// One end of a connection: a server that accepts remotes, or a client (also each accepted
    /// remote). Owns the accept and read threads. Each packet goes on the stream as its length
    /// (4 bytes, big-endian) and the bytes of the packet manager, so the reader can cut the
    /// stream into packets whatever chunks it arrives in.
    /// </summary>
    public abstract class BaseSocketCommunication
    {
        /// <summary>
        /// Set on an accept thread: a remote started there reads only once it has been handed on.
        /// </summary>
        [ThreadStatic]
        private static bool sAccepting;

        private readonly object mWriteLock = new object();
        private volatile bool mRunning;
        private int mClosed;
        private bool mReadDeferred;

        public DataPacketManager PacketManager { get; private set; }
        public SocketMode Mode { get; private set; }
        public string IP { get; private set; }
        public int Port { get; private set; }
        public abstract bool IsConnected { get; }

        public event EventOnClientAccepted OnClientAccepted;
        public event EventOnReceivedPacket OnReceivedPacket;
        public event Action<BaseSocketCommunication> OnClosing;
        public event Action OnConnecting;
        public event Action<string> OnMessage;

        protected BaseSocketCommunication(DataPacketManager packetManager, SocketMode mode)
        {
            this.PacketManager = packetManager;
            this.Mode = mode;
        }

        /// <summary>
        /// Server: listens on ip and port and accepts remotes. Client: connects to ip and port
        /// (unless it already has a connection) and reads packets.
        /// </summary>
        public void Start(string ip, int port)
        {
            this.IP = ip;
            this.Port = port;
            this.mClosed = 0;
            this.mRunning = true;
            if (OnConnecting != null)
            {
                OnConnecting();
            }

            if (this.Mode == SocketMode.Server)
            {
                OnCreateServer();
                ThreadManager.RunThread("DataStreamer accept " + port, new Action(AcceptThread));
            }
            else
            {
                OnCreateClient();
                if (sAccepting)
                {
                    this.mReadDeferred = true;
                }
                else
                {
                    ThreadManager.RunThread("DataStreamer read " + ip, new Action(ReadThread));
                }
            }
        }

        public void SendPacket(DataPackBase packet)
        {
            try
            {
                OnSendPacket(packet);
            }
            catch (OnDisconnectException)
            {
                Close(false);
            }
        }

        public void Disconnect()
        {
            Close(true);
        }

        protected virtual void OnSendPacket(DataPackBase packet)
        {
            byte[] data = this.PacketManager.Serialize(packet);
            byte[] frame = new byte[4 + data.Length];
            frame[0] = (byte)(data.Length >> 24);
            frame[1] = (byte)(data.Length >> 16);
            frame[2] = (byte)(data.Length >> 8);
            frame[3] = (byte)data.Length;
            Array.Copy(data, 0, frame, 4, data.Length);
            lock (this.mWriteLock)
            {
                OnWriteMessage(frame);
            }
        }

        protected virtual void OnReceivingPacket(DataPackBase packet)
        {
            if (OnReceivedPacket != null)
            {
                OnReceivedPacket(this, packet);
            }
        }

        protected abstract void OnCreateServer();
        protected abstract void OnCreateClient();

        /// <summary>
        /// Blocks until a remote connects; returns it started, or null.
        /// </summary>
        protected abstract BaseSocketCommunication OnAcceptRemotes();

        /// <summary>
        /// Blocks until bytes arrive and returns them (any part of the stream). Throws
        /// <see cref="OnDisconnectException"/> when the connection is gone.
        /// </summary>
        protected abstract byte[] OnReadMessage(out int length);
        protected abstract void OnWriteMessage(byte[] data);

        /// <summary>
        /// Called when this end is disconnected by <see cref="Disconnect"/>.
        /// </summary>
        protected abstract void OnDisconnecting();

        /// <summary>
        /// Called when the other end has closed the connection or it broke.
        /// </summary>
        protected abstract void OnClientClosing();

        private void AcceptThread()
        {
            while (this.mRunning)
            {
                BaseSocketCommunication remote;
                sAccepting = true;
                try
                {
                    remote = OnAcceptRemotes();
                }
                finally
                {
                    sAccepting = false;
                }
                if (remote == null)
                {
                    continue;
                }
                try
                {
                    if (OnClientAccepted != null)
                    {
                        OnClientAccepted(this, remote);
                    }
                }
                catch (Exception e)
                {
                    RaiseMessage(e.Message);
                }
                if (remote.mReadDeferred)
                {
                    remote.mReadDeferred = false;
                    ThreadManager.RunThread("DataStreamer read " + remote.IP, new Action(remote.ReadThread));
                }
            }
        }

        private void ReadThread()
        {
            List<byte> received = new List<byte>();
            try
            {
                while (this.mRunning)
                {
                    int length;
                    byte[] chunk = OnReadMessage(out length);
                    for (int i = 0; i < length; ++i)
                    {
                        received.Add(chunk[i]);
                    }

                    while (received.Count >= 4)
                    {
                        int size = (received[0] << 24) | (received[1] << 16) | (received[2] << 8) | received[3];
                        if (size < 0)
                        {
                            throw new OnDisconnectException();
                        }
                        if (received.Count - 4 < size)
                        {
                            break;
                        }
                        byte[] data = received.GetRange(4, size).ToArray();
                        received.RemoveRange(0, 4 + size);
                        Receive(data);
                    }
                }
            }
            catch (Exception e)
            {
                if (!(e is OnDisconnectException))
                {
                    RaiseMessage(e.Message);
                }
            }
            Close(false);
        }

        private void Receive(byte[] data)
        {
            DataPackBase packet = this.PacketManager.Deserialize(data);
            if (packet == null)
            {
                return;
            }
            try
            {
                OnReceivingPacket(packet);
            }
            catch (OnDisconnectException)
            {
                throw;
            }
            catch (Exception e)
            {
                RaiseMessage(e.Message);
            }
        }

        /// <summary>
        /// Runs once for each start: stops the threads, closes and raises OnClosing.
        /// </summary>
        private void Close(bool disconnecting)
        {
            if (Interlocked.Exchange(ref this.mClosed, 1) == 1)
            {
                return;
            }
            this.mRunning = false;
            try
            {
                if (disconnecting)
                {
                    OnDisconnecting();
                }
                else
                {
                    OnClientClosing();
                }
                if (OnClosing != null)
                {
                    OnClosing(this);
                }
            }
            catch (Exception e)
            {
                RaiseMessage(e.Message);
            }
        }

        private void RaiseMessage(string message)
        {
            if (OnMessage != null)
            {
                OnMessage(message);
            }
        }
    }
}
