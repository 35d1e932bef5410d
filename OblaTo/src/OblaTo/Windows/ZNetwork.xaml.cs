/*
 * Lets the user host a network server or join one as a client, and fills in the client address
 * from servers found on the local network. Initialize stores the application and subscribes to
 * server discovery. Each discovery rebuilds the server list, and picking an entry copies its IP
 * and port into the client fields. Both buttons read the port text boxes, and any failure is shown
 * in an error dialog.
 */
namespace OblaTo.Windows
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using ValraVo;
    using ValraVo.Network;
    using ValraVo.WindowsManager.Windows;
    using SharpDepend;
    using static SharpDepend.Manager;

    public partial class ZNetwork : UserControl, IWindowNetwork
    {
        /// <summary>
        /// Set only by Initialize, so discovery and the buttons depend on Initialize having run
        /// first.
        /// </summary>
        private IValraVoApplication mApplication;

        public ZNetwork()
        {
            InitializeComponent();
            ushort defaultPort = 2105;
            LocalPort.Text = defaultPort.ToString();
            // Both port fields start at the same default, so hosting and joining match unless
            // edited.
            ClientPort.Text = LocalPort.Text;
        }

        public string Title
        {
            get
            {
                return "Network";
            }
        }

        public void Initialize(IValraVoApplication application, ValraVo.WindowsManager.IWindowBase window)
        {
            this.mApplication = application;
            mApplication.Core.Network.OnDetectedLocalServer += Network_OnDetectedLocalServer;
        }

        private void Network_OnDetectedLocalServer()
        {
            // Discovery is raised outside the UI thread's control, so the list is rebuilt through
            // the dispatcher.
            Application.Current.Dispatcher.Invoke(() =>
            {
                LocalServers.Items.Clear();
                foreach (var server in mApplication.Core.Network.AvailableLocalServers)
                {
                    LocalServers.Items.Add(server);
                }
            });
        }

        private void LocalServers_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var selectedServer = (PrireNexClient.ServerInfo)LocalServers.SelectedItem;
            // Clearing the list during a rebuild leaves no selection, so a null item is skipped.
            if (selectedServer != null)
            {
                ClientIp.Text = selectedServer.IP;
                ClientPort.Text = selectedServer.Port.ToString();
            }
        }

        public void OnShown(object parameter)
        {
        }

        private void Client_Connect_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var host = ClientIp.Text;
                // Non-numeric or too-large text makes int.Parse throw, which the catch reports
                // like a connection failure.
                var port = int.Parse(ClientPort.Text);
                mApplication.Core.Network.ConnectClient(host, port);
            }
            catch (Exception ex)
            {
                DialogManager.Show($"Could not connect: {ex.Message}", "Connection failed", DialogIcon.Error);
            }
        }

        private void Server_Start_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A bad port entry is caught below and shown in a dialog.
                var port = int.Parse(LocalPort.Text);
                mApplication.Core.Network.StartServer(port);
            }
            catch (Exception ex)
            {
                DialogManager.Show($"Could not start server: {ex.Message}", "Connection failed", DialogIcon.Error);
            }
        }

    }
}
