/*
 * Connects to a chat server over the encrypted AESServerClient and exchanges chat packets. The
 * constructor registers the three chat packet types on a DataPacketManager, wires the handlers and
 * starts the connection. Once the encryption handshake finishes, the client announces its alias,
 * and only from then on does Send transmit messages. Incoming ChatMessage and ChatError packets
 * both reach subscribers as plain text through OnGotMessage.
 */
using DataStreamer.Delegates;
using DataStreamer.Sockets;
using System;

namespace DataStreamer.CompleteManagements
{
    public class ChatClient
    {
        /// <summary>
        /// Set only by the handshake callback; Send drops messages while it is false.
        /// </summary>
        private bool mConnected;
        public DataPacketManager Manager { get; private set; }
        public AESServerClient Client { get; private set; }
        public String MyAlias { get; private set; }
        public event Action<String> OnGotMessage;

        public ChatClient(uint magicPacketNumber, String ip, String myAlias)
        {
            MyAlias = myAlias;
            Manager = new DataPacketManager(magicPacketNumber);
            Manager.RegisterDataPack(typeof(ChatEngine.ChatMessage), ChatEngine.ChatMessage.ID);
            Manager.RegisterDataPack(typeof(ChatEngine.ChatClientConnect), ChatEngine.ChatClientConnect.ID);
            Manager.RegisterDataPack(typeof(ChatEngine.ChatError), ChatEngine.ChatError.ID);
            Manager.OnError += new EventOnError(Manager_OnError);

            Client = new AESServerClient(Manager, SocketMode.Client);
            Client.OnClientHandshakedDone += new EventOnClientHandshakedDone(Client_OnClientHandshakedDone);
            // Errors and chat messages are both reported as text, so a subscriber cannot tell them
            // apart; any other packet type throws NotSupportedException.
            Client.OnReceivedPacket += new EventOnReceivedPacket((client,packet)=>{
                if(packet is ChatEngine.ChatError){
                    var myError = (ChatEngine.ChatError)packet;
                    if(OnGotMessage!=null){
                        OnGotMessage(myError.Error.Value);    
                    }
                    return;
                }else if (packet is ChatEngine.ChatMessage){
                    var chatMessage = (ChatEngine.ChatMessage)packet;
                    if(OnGotMessage!=null){
                        OnGotMessage(chatMessage.Message.Value);    
                    }
                    return;
                }else{
                    throw new NotSupportedException("Packet '"+packet.GetType().Name+"' not supported.");
                }
            });

            // The port is fixed at 999; only the address comes from the caller.
            Client.Start(ip, 999);
        }

        private void Manager_OnError(DataPacketManager sender, string error)
        {
        }
        /// <summary>
        /// Runs after the handshake with the server, so the alias is the first chat packet and goes
        /// out encrypted, because AESServerClient sets SecurityAccepted before raising this event.
        /// </summary>
        private void Client_OnClientHandshakedDone(BaseSocketCommunication client)
        {
            mConnected = true;
            ChatEngine.ChatClientConnect packet = new ChatEngine.ChatClientConnect();
            packet.Alias.Value = MyAlias;
            Client.SendPacket(packet);
        }


        public void Send(String message, String to)
        {
            if (mConnected)
            {
                ChatEngine.ChatMessage packet = new ChatEngine.ChatMessage();
                packet.Message.Value = message;
                packet.To.Value = to;
                Client.SendPacket(packet);
            }
        }
    }
}
