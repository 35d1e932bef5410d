/*
 * Chat room page with a message area, a text entry and send button, and a list of connected users.
 * Connect and disconnect notifications are applied on the main thread, where mUsers is updated and
 * the users label is rebuilt in full from it. Sent text goes to the core network chat room and the
 * entry is then cleared; received messages are appended to the chat box one per line.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using ValraVo;
using ValraVo.ApplicationInterface;
using ValraVo.Network.Chat;
using RaltaTo.Classes;
using RaltaTo.Classes.Primitives;

namespace RaltaTo.Controls
{
    public class ZNetworking : Grid, INetworkingInterface
    {
         #region - - - - - - Fields - - - - - -

        private IValraVoApplication mApplication = null;
        /// <summary>
        /// Keyed by alias, so aliases must be unique: Add throws on a repeated alias, while Remove
        /// of an unknown alias does nothing.
        /// </summary>
        private Dictionary<string, NetworkUser> mUsers = new Dictionary<string, NetworkUser>();

        internal Entry SendTextbox;
        internal Label Users;
        internal Label ChatBox;
        internal ZButton SendTextButton;

        #endregion - - - - - - - - - - - - - - - - - -

        #region - - - - - - Constructor - - - - - -

        /// <summary>
        /// Initializes a new instance of the <see cref="ZNetworking"/> class.
        /// </summary>
        public ZNetworking()
        {
            // Outer grid: a star column and a 300-unit column, over a 16-unit header row and a
            // star content row; the header row holds the two caption labels.
            ColumnDefinitions.Add(new ColumnDefinition()
            {
                Width = new GridLength(109, GridUnitType.Star)
            });
            ColumnDefinitions.Add(new ColumnDefinition()
            {
                Width = 300
            });
            RowDefinitions.Add(new RowDefinition()
            {
                Height = 16
            });
            RowDefinitions.Add(new RowDefinition()
            {
                Height = new GridLength(17, GridUnitType.Star)
            });

            // Sits in the outer content row, first column; its star row holds the chat box across
            // both columns, and its 145-unit row holds the entry beside a 150-unit send button.
            Grid chatPlaceholder = new Grid()
            {
            };
            Grid.SetRow(chatPlaceholder, 1);
            chatPlaceholder.ColumnDefinitions.Add(new ColumnDefinition()
            {
                Width = new GridLength(109, GridUnitType.Star)
            });
            chatPlaceholder.ColumnDefinitions.Add(new ColumnDefinition()
            {
                Width = 150
            });
            
            chatPlaceholder.RowDefinitions.Add(new RowDefinition());
            chatPlaceholder.RowDefinitions.Add(new RowDefinition()
            {
                Height = 145
            });
            Children.Add(chatPlaceholder);

            ChatBox = new Label()
            {
                BackgroundColor = GlobalColors.ZGlobalGridColor3
            };
            Grid.SetRow(ChatBox, 0);
            Grid.SetColumn(ChatBox, 0);
            Grid.SetColumnSpan(ChatBox, 2);
            chatPlaceholder.Children.Add(ChatBox);

            SendTextbox = new Entry();
            Grid.SetRow(SendTextbox, 1);
            Grid.SetColumn(SendTextbox, 0);
            chatPlaceholder.Children.Add(SendTextbox);

            SendTextButton = new ZButton();
            SendTextButton.Clicked +=new EventHandler(SendTextButton_Click);
            Grid.SetRow(SendTextButton, 1);
            Grid.SetColumn(SendTextButton, 1);
            chatPlaceholder.Children.Add(SendTextButton);

            Users = new Label()
            {
                BackgroundColor = GlobalColors.ZGlobalGridColor2
            };
            Grid.SetRow(Users, 1);
            Grid.SetColumn(Users, 1);
            // Placed in the outer content row, second column, beside the chat area.
            Children.Add(Users);

            Label chatLabel = new Label()
            {
                Text = "All messages:"
            };
            this.Children.Add(chatLabel);

            Label usersLabel = new Label()
            {
                
            };
            Grid.SetColumn(usersLabel, 1);
            usersLabel.Text = "Connected users:";
            this.Children.Add(usersLabel);
        }

        void SendTextButton_Click(object sender, EventArgs e)
        {
            mApplication.Core.Network.ChatRoom.SendText(SendTextbox.Text);
            // Cleared only after SendText returns, so a throwing send leaves the text in place.
            SendTextbox.Text = String.Empty;
        }

        #endregion

        #region INetworkingInterface Members

        public void OnConnectedUser(NetworkUser user)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                mUsers.Add(user.Alias, user);
                UpdateUserListbox();
            });
        }

        public void OnDisconnectedUser(NetworkUser user)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                mUsers.Remove(user.Alias);
                UpdateUserListbox();
            });
        }

        /// <summary>
        /// Rebuilds the text rather than patching it, so the shown order follows the dictionary's
        /// enumeration and a removed user disappears at once.
        /// </summary>
        private void UpdateUserListbox()
        {
            this.Users.Text = String.Empty;
            foreach (var item in mUsers)
            {
                // Each entry is a KeyValuePair, so only its key, the alias, is shown.
                this.Users.Text += item.Key + Environment.NewLine;
            }   
        }

        public void OnIdleUser(NetworkUser user)
        {
            Device.BeginInvokeOnMainThread(() =>
            {

            });
        }

        public void OnMessageReceived(NetworkUser user, string message)
        {
            // Only the message text is shown, followed by a newline; the sending user is not
            // shown.
            this.ChatBox.Text += message + Environment.NewLine;
        }

		public string Name
		{
			get { return "ChatRoom"; }
		}

		public string Image
		{
			get { return "Images/Icons/menu_chat.png"; }
		}

		public void Initialize(ValraVo.IValraVoApplication application)
		{
            mApplication = application;
            mApplication.Core.ZSController.HostApplication.NetworkInterface = this;
        }

		public void OnFocus()
		{
            
		}

		public void OnUnfocus()
		{
            
		}

        #endregion
    }
}
