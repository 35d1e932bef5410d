/*
 * Tracks the remote chat users announced by incoming packets and passes joins, idle updates,
 * departures and chat text on to the host application's network interface.
 * OnReceivedChatRoomMessage handles incoming packets. UserMessage packets add or drop entries in a
 * dictionary keyed by alias value. UserTextMessage packets become display lines only for aliases
 * already in that dictionary. SendText sends outgoing text and also echoes it back to the same
 * interface.
 */
namespace ValraVo.Network
{
    using System;
    using System.Collections.Generic;

    using DataStreamer;
    using ValraVo.Network.Messages;
    using ValraVo.Network.Chat;

    public class ChatManager
    {
        private IValraVoApplication mApplication;
        /// <summary>
        /// Users keyed by the alias Value carried in each UserMessage. The display name kept on the
        /// NetworkUser comes from the alias Text instead.
        /// </summary>
        private Dictionary<string, ValraVo.Network.Chat.NetworkUser> mUsers;

        public ChatManager(IValraVoApplication application)
        {
            mApplication = application;

            mUsers = new Dictionary<string, ValraVo.Network.Chat.NetworkUser>();
        }

        /// <summary>
        /// Packets of other types are ignored. UserMessage packets whose alias value is null are
        /// also ignored, since that value is the dictionary key.
        /// </summary>
        internal void OnReceivedChatRoomMessage(DataPackBase packet)
        {
            if (packet is UserMessage)
            {
                UserMessage msg = (UserMessage)packet;
                UserMessage.UserMessageType type = (UserMessage.UserMessageType)msg.MessageType.Value;

                if (msg.Alias.Value == null)
                {
                    return;
                }

                switch (type)
	            {
                    // An idle message from an unknown alias registers the user first, so
                    // OnConnectedUser always comes before OnIdleUser. The display alias and the
                    // time of the last update are refreshed on every idle message.
                    case UserMessage.UserMessageType.Idle:
                        if (!mUsers.ContainsKey(msg.Alias.Value))
                        {
                            NetworkUser user = new NetworkUser(msg);
                            mUsers.Add(msg.Alias.Value, user);
                            mApplication.Core.ZSController.HostApplication.NetworkInterface.OnConnectedUser(user);
                        }
                        
                        NetworkUser networkUser = mUsers[msg.Alias.Value];
                        networkUser.Alias = msg.Alias.Text;
                        networkUser.TimeSinceUpdated = DateTime.Now;
                        mApplication.Core.ZSController.HostApplication.NetworkInterface.OnIdleUser(networkUser);
                        break;

                    // A repeated Connected message for a known alias is ignored, so
                    // OnConnectedUser fires once per alias until that alias disconnects.
                    case UserMessage.UserMessageType.Connected:
                        if (!mUsers.ContainsKey(msg.Alias.Value))
                        {
                            NetworkUser user1 = new NetworkUser(msg);
                            mUsers.Add(msg.Alias.Value, user1);
                            mApplication.Core.ZSController.HostApplication.NetworkInterface.OnConnectedUser(user1);
                        }
                        break;

                    // Disconnecting an alias that was never registered does nothing. Otherwise the
                    // entry is removed before OnDisconnectedUser is raised.
                    case UserMessage.UserMessageType.Disconnected:
                        NetworkUser user2;
                        if (mUsers.TryGetValue(msg.Alias.Value, out user2))
                        {
                            mUsers.Remove(msg.Alias.Value);
                            mApplication.Core.ZSController.HostApplication.NetworkInterface.OnDisconnectedUser(user2);
                        }
                        break;

                    default:
                        break;
	            }
            }
            else if(packet is UserTextMessage)
            {
                UserTextMessage msg = (UserTextMessage)packet;
                
                NetworkUser user;
                // Text from a null or unregistered alias is dropped, so a line is only shown for
                // users already seen through a UserMessage.
                if (msg.UserAlias.Value == null || !mUsers.TryGetValue(msg.UserAlias.Value, out user))
                {
                    return;
                }

                // With alias Text "Lead" and text "hi", the line becomes "Lead: hi".
                string message = user.Alias + ": " + msg.Text.Value;

                mApplication.Core.ZSController.HostApplication.NetworkInterface.OnMessageReceived(user, message);
            }
        }

        public void SendText(string text)
        {
            // Nothing is sent or echoed while no remote user is known. The local echo passes a
            // null user and uses the prefix "Me: " in place of an alias.
            if (mUsers.Count > 0)
            {
                UserTextMessage msg = new UserTextMessage();
                msg.UserAlias.Value = mApplication.Core.Network.MyAlias;
                msg.Text.Value = text;

                mApplication.Core.Network.SendMessage(msg);
                mApplication.Core.ZSController.HostApplication.NetworkInterface.OnMessageReceived(null, "Me: " + text);    
            }
        }
    }
}
