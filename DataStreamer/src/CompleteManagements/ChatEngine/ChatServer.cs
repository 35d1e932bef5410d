/*
 * Runs a chat server that accepts socket clients, records each one under the alias it announces,
 * and relays chat messages to the client named in each message's To field. The constructor
 * registers the three chat packet types, attaches the accept handler and then starts the server.
 * Each accepted client gets receive and close handlers. Closing unhooks them and removes the
 * client from both collections. OnGotMessage reports connects and disconnects as text.
 */
using DataStreamer.Delegates;
using DataStreamer.Sockets;
using System;
using System.Collections.Generic;

namespace DataStreamer.CompleteManagements.ChatEngine
{
    public class ChatServer
    {
        private List<BaseSocketCommunication> mClients;
        /// <summary>
        /// Maps each announced alias to its client. Dictionary.Add throws on a duplicate key, so
        /// two clients cannot share an alias.
        /// </summary>
        private Dictionary<String, BaseSocketCommunication> mAliasClients;
        public DataPacketManager Manager { get; private set; }
        public AESServerClient Server { get; private set; }
        public event Action<String> OnGotMessage;

        public ChatServer(uint magicPacketNumber)
        {
            this.mClients = new List<BaseSocketCommunication>();
            this.mAliasClients = new Dictionary<String, BaseSocketCommunication>();

            Manager = new DataPacketManager(magicPacketNumber);
            Manager.RegisterDataPack(typeof(ChatMessage), ChatMessage.ID);
            Manager.RegisterDataPack(typeof(ChatClientConnect), ChatClientConnect.ID);
            Manager.RegisterDataPack(typeof(ChatError), ChatError.ID);
            Manager.OnError +=new EventOnError(Manager_OnError);
       
            Server = new AESServerClient(Manager, SocketMode.Server);
            Server.OnClientAccepted += new EventOnClientAccepted(Server_OnClientAccepted);
            // Starting after the accept handler is attached means no client can be accepted
            // unhandled.
            Server.Start("0.0.0.0", 999);
        }
        private void Manager_OnError(DataPacketManager sender, string error)
        {
        }

        private void Server_OnClientAccepted(BaseSocketCommunication server, BaseSocketCommunication client)
        {
            // Accepted clients are not added to either collection until they send a
            // ChatClientConnect.
            client.OnClosing += new Action<BaseSocketCommunication>(client_OnClosing);
            client.OnReceivedPacket += new EventOnReceivedPacket(client_OnReceivedPacket);
        }
        private void client_OnClosing(BaseSocketCommunication client)
        {
            // A new delegate for the same method and instance compares equal, so this detaches the
            // handler added on accept.
            client.OnClosing -= new Action<BaseSocketCommunication>(client_OnClosing);
            client.OnReceivedPacket -= new EventOnReceivedPacket(client_OnReceivedPacket);

            mClients.Remove(client);
            // Stays empty for a client that closed without announcing an alias, giving "'' has
            // disconnected."
            String alias = String.Empty;
            foreach (var q in mAliasClients)
            {
                if (q.Value == client)
                {
                    alias = q.Key;
                    // The break right after removal stops the enumerator advancing over the
                    // modified dictionary, which would throw.
                    mAliasClients.Remove(q.Key);
                    break;
                }
            }
            if (OnGotMessage != null)
            {
                OnGotMessage("'" + alias + "' has disconnected.");
            }
        }
        private void client_OnReceivedPacket(BaseSocketCommunication client, DataPackBase packet)
        {
            if (packet is ChatClientConnect)
            {
                var myPacket = (ChatClientConnect)packet;
                // The check is per client, not per alias. A second client reusing an alias fails
                // at Add below, before being added to mClients.
                if (mClients.Contains(client))
                {
                    throw new Exception("Client with alias '" + myPacket.Alias.Value + "' already has been connected with an alias.");
                }

                mAliasClients.Add(myPacket.Alias.Value, client);
                mClients.Add(client);

                if (OnGotMessage != null)
                {
                    OnGotMessage("'" + myPacket.Alias.Value + "' has connected.");
                }
            }
            else if(packet is ChatMessage){
                ChatMessage cPacket = (ChatMessage)packet;
                String to = cPacket.To.Value;
                // The sender need not have an alias itself. An unknown recipient gets a ChatError
                // sent back to the sender instead.
                if (this.mAliasClients.ContainsKey(to))
                {
                    // Sending to specific client
                            this.mAliasClients[to].SendPacket(cPacket);
                }
                else
                {
                    var error = new ChatError();
                    error.Error.Value = "Alias '"+to+"' do not exist!";
                    client.SendPacket(error);
                }
            }else{
                throw new NotSupportedException("Packet '"+packet.GetType().Name+"' not supported.");
            }
        }

        /// <summary>
        /// Only clients that announced an alias receive this. One packet instance is sent to each,
        /// with To left unset.
        /// </summary>
        public void SendToAll(String message)
        {
            ChatMessage packet = new ChatMessage();
            packet.Message.Value = message;
            foreach (var client in mAliasClients)
            {
                client.Value.SendPacket(packet);
            }
        }
    }
}
