/*
 * Adds AES encryption on top of ServerClient. A listening instance creates a client-mode instance
 * for each accepted socket, gives it a fresh initialization vector and sends that vector in a
 * HandshakeMessage. The connecting side adopts the vector, marks the message consumed and echoes
 * it back, and both sides then set SecurityAccepted. After that, outgoing packets are serialized,
 * encrypted and wrapped in a SecurityMessage. Incoming SecurityMessages are decrypted and
 * deserialized before being passed on.
 */
using DataStreamer.Delegates;
using DataStreamer.Messages;
using SharpDepend;
using static SharpDepend.Manager;
using System;

namespace DataStreamer.Sockets
{
    public class AESServerClient : ServerClient
    {
        private static readonly string KEY = "<AES_KEY>";
        public bool SecurityAccepted
        {
            get;
            private set;
        }
        public IAESSecurity Security
        {
            get;
            private set;
        }


        public event EventOnClientHandshakedDone OnClientHandshakedDone;

        public AESServerClient(DataPacketManager packetManager, SocketMode mode) : this(packetManager, mode, null) { }
        public AESServerClient(DataPacketManager packetManager, SocketMode mode, ISocketClient client) : base(packetManager, mode, client)
        {
            // Only client-mode instances get a Security object; every instance builds its key with
            // GetHashSha256 from the same KEY and a length of 16.
            if (mode == SocketMode.Client)
            {
                this.Security = AESSecurityManager.CreateAESSecurity();
                this.Security.SetKey(AESSecurityManager.GetHashSha256(KEY, 16), 16);
            }
        }

        protected override BaseSocketCommunication OnAcceptRemotes()
        {
            try
            {
                ISocketClient client = this.Server.AcceptTcpClient();
                if (client == null)
                {
                    return null;
                }
                String ip = "";
                int port = 0;

                AESServerClient aesClient = new AESServerClient(this.PacketManager, SocketMode.Client, client);
                aesClient.Security = AESSecurityManager.CreateAESSecurity();
                aesClient.Security.SetKey(AESSecurityManager.GetHashSha256(KEY, 16), 16);
                // The listening side creates the vector; the remote side receives it in the
                // handshake instead of generating its own.
                aesClient.Security.GenerateInitializeVector(16);
                aesClient.Start(ip, port);

                HandshakeMessage packet = new HandshakeMessage();
                // Handshake messages bypass encryption in OnSendPacket, so this goes out in plain
                // form.
                packet.Accepted.Value = false;
                packet.InitializeVector.Text = aesClient.Security.InitializeVector;
                aesClient.SendPacket(packet);


                return aesClient;
            }
            catch (Exception e)
            {
                return null;
            }
        }

        protected override void OnReceivingPacket(DataPackBase packet)
        {
            if (packet is HandshakeMessage)
            {
                HandshakeMessage hPacket = (HandshakeMessage)packet;
                hPacket.Accepted.Value = true;
                // First arrival on the connecting side: adopt the vector, mark it consumed, echo
                // it back and report the handshake as done. The echo reaches the listening side
                // with both flags set and lands in the next branch.
                if (!hPacket.Consumed.Value)
                {
                    hPacket.Consumed.Value = true;
                    Security.InitializeVector = hPacket.InitializeVector.Text;
                    this.SecurityAccepted = true;
                    this.SendPacket(hPacket);

                    if(OnClientHandshakedDone!=null){
                        OnClientHandshakedDone(this);
                    }
                    return;
                }
                else if (hPacket.Accepted.Value && hPacket.Consumed.Value)
                {
                    this.SecurityAccepted = true;
                    return;
                }
                else
                {
                    throw new Exception("Invalid handshake state.");
                }
            }
            else if (packet is SecurityMessage)
            {
                // A SecurityMessage that arrives before the handshake has finished is dropped.
                if (SecurityAccepted)
                {
                    SecurityMessage secPacket = (SecurityMessage)packet;
                    byte[] buffer = Security.Decrypt(secPacket.Binary.Data);
                    DataPackBase packet2 = PacketManager.Deserialize(buffer);

                    // Only the decrypted inner packet is handed to the base handling.
                    base.OnReceivingPacket(packet2);
                    return;
                }
            }
            else
            {
                throw new NotSupportedException("Packet " + packet.GetType().Name + " is not supported.");
            }
        }

        protected override void OnSendPacket(DataPackBase packet)
        {
            if (packet is HandshakeMessage)
            {
                base.OnSendPacket(packet);
                return;
            }

            // Until SecurityAccepted is set, non-handshake packets are not sent at all.
            if (this.SecurityAccepted)
            {
                SecurityMessage sPacket = new SecurityMessage();
                var data = PacketManager.Serialize(packet);
                var enc = Security.Encrypt(data);
                
                sPacket.IsCrypted.Value = true;
                sPacket.Binary.Data = enc;
                base.OnSendPacket(sPacket);
            }
        }
    }
}
