/*
 * Collects a remote IP and port and asks the application's network core to connect as a client.
 * Initialize subscribes to the local-server detection event. Each such event rebuilds the list of
 * discovered servers on the main thread, and tapping one copies its IP and port into the entry
 * fields. Connect parses the port and calls ConnectClient, and any exception is reported in an
 * error dialog.
 */
using System;
using ValraVo.WindowsManager.Windows;
using ValraVo;
using RaltaTo.Classes.Primitives;
using static SharpDepend.Manager;
using Xamarin.Forms;
using ValraVo.WindowsManager;
using SoundEngine3.DspPlugins;

namespace RaltaTo.Windows
{
    public class ZNetwork : StackLayout, IWindowNetwork
    {
        IValraVoApplication mApplication;

        SimpleListBox LocalServers;

        ZEntry ClientIp;
        ZEntry ClientPort;

        ZButton Connect;

        public ZNetwork()
        {

            var CL = new ZLabel();
            CL.Text = "Remote IP";
            this.Children.Add(CL);

            ClientIp = new ZEntry();
            // Prefilled text that the user, or a tapped server entry, overwrites.
            ClientIp.Text = "192.168.1.138";
            this.Children.Add(ClientIp);

            var CL2 = new Label();
            CL2.Text = "Remote Port";
            this.Children.Add(CL2);

            ClientPort = new ZEntry();
            ClientPort.Text = ((ushort)2105).ToString();
            this.Children.Add(ClientPort);

            Connect = new ZButton();
            Connect.Text = "Connect";
            Connect.Clicked += Client_Connect_Click;
            this.Children.Add(Connect);

            this.LocalServers = new SimpleListBox("Local servers");
            this.Children.Add(LocalServers);
        }

        public void Initialize(IValraVoApplication application, IWindowBase window)
        {
            this.mApplication = application;
            // The handler reads mApplication, so the field is assigned before subscribing.
            this.mApplication.Core.Network.OnDetectedLocalServer += Network_OnDetectedLocalServer;
        }

        void Network_OnDetectedLocalServer()
        {
            // The event may arrive off the UI thread. The list is rebuilt wholesale from
            // AvailableLocalServers each time, so it mirrors the current set rather than
            // accumulating.
            Device.BeginInvokeOnMainThread(() =>
            {
                LocalServers.Clear();
                foreach (var ls in mApplication.Core.Network.AvailableLocalServers)
                {
                    LocalServers.Add(ls.ToString(), ls, Tapped);
                }
            }
                );
        }

        void Tapped(object command)
        {
            // The command is the ServerInfo stored as the entry payload in
            // Network_OnDetectedLocalServer.
            var l = (ValraVo.Network.PrireNexClient.ServerInfo)command;
            ClientIp.Text = l.IP;
            ClientPort.Text = l.Port.ToString();
        }

        public void OnShown(object parameter)
        {

        }

        void Client_Connect_Click(object sender, EventArgs e)
        {
            try
            {
                string IP = ClientIp.Text;
                // int.Parse throws FormatException for empty or non-numeric text such as "abc",
                // and OverflowException beyond the int range. Both, like any failure in
                // ConnectClient, end in the catch and are shown with their message.
                int port = int.Parse(ClientPort.Text);

                mApplication.Core.Network.ConnectClient(IP, port);

            }
            catch (Exception ex)
            {
                DialogManager.Show("Could not connect: " + ex.Message, "Connection failed", SharpDepend.DialogIcon.Error);
            }

        }


        /// <summary>
        /// Intentionally empty, since this window has no DSP selection.
        /// </summary>
        public void SetSelectedDspCallback(Action<DspPluginInfo> callback)
        {
        }

        public string Title
        {
            get { return "Network"; }
        }
    }
}
