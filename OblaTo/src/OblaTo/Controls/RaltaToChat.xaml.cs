/*
 * Shows a chat room with a user list, a message log and a text box whose text is sent through the
 * application's network chat room. Initialize registers this control as the host's network
 * interface, and the network side then calls the On... callbacks. The connect, disconnect and idle
 * callbacks run their work on the UI thread through Dispatcher.Invoke. The mUsers dictionary is
 * keyed by alias and kept in step with the Users list.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using ValraVo.ApplicationInterface;
using ValraVo;
using System.Windows;
using System.Media;

namespace OblaTo.Controls
{
    public partial class ZNetworking : UserControl, INetworkingInterface, IPage
    {
        public string Image
        {
            get
            {
                // This page supplies no icon path.
                return null;
            }
        }
        private IValraVoApplication mApplication;

        public ZNetworking()
        {
            this.InitializeComponent();
            this.Name = "ChatRoom";
            mUsers = new Dictionary<string, ValraVo.Network.Chat.NetworkUser>();
            SendTextButton.Click += new RoutedEventHandler(SendTextButton_Click);
        }

        void SendTextButton_Click(object sender, RoutedEventArgs e)
        {
            // Needs Initialize to have run first, because mApplication is only assigned there.
            mApplication.Core.Network.ChatRoom.SendText(SendTextbox.Text);
            SendTextbox.Clear();

        }

        public void OnConnectedUser(ValraVo.Network.Chat.NetworkUser user)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {


                // Dictionary.Add throws if the alias is already present, so a second connect under
                // the same alias fails inside the dispatched action.
                mUsers.Add(user.Alias, user);
                Users.Items.Add(user);
            }));
        }

        public void OnDisconnectedUser(ValraVo.Network.Chat.NetworkUser user)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                Users.Items.Remove(user);
                mUsers.Remove(user.Alias);
            }));

        }

        public void OnIdleUser(ValraVo.Network.Chat.NetworkUser user)
        {
            this.Dispatcher.Invoke(new Action(() =>
              {
                  // Refresh redraws the existing entries so the idle user's changed state shows;
                  // the collection itself is unchanged.
                  Users.Items.Refresh();
              }));
        }

        public void OnMessageReceived(ValraVo.Network.Chat.NetworkUser user, string message)
        {
            // Each message is appended as its own line; the user argument is not written to the
            // log.
            ChatBox.Text += message + "\n";
            System.Media.SystemSounds.Asterisk.Play();
        }
        private Dictionary<string, ValraVo.Network.Chat.NetworkUser> mUsers;

        public void Initialize(IValraVoApplication application)
        {
            this.mApplication = application;
            mApplication.Core.ZSController.HostApplication.NetworkInterface = this;
        }

        public void OnFocus()
        {
        }

        public void OnUnfocus()
        {
        }
    }
}
