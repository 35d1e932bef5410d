/*
 * Collects a feedback header, message and optional contact email, hands them to the application's
 * controller and closes the window. Initialize must run before Send is clicked, because the
 * handler uses both stored references.
 */
using System.Windows;
using System.Windows.Controls;
using ValraVo.WindowsManager.Windows;

using ValraVo;
using ValraVo.WindowsManager;

using ValraVo.Network;

namespace OblaTo.Windows
{
    /// <summary>
    /// Logique d'interaction pour ZUserFeedbacks.xaml
    /// </summary>
    public partial class ZUserFeedbacks : UserControl, IWindowUserFeedbacks
    {
        private IValraVoApplication mApplication;
        private IWindowBase mWindow;

        public string Title { get { return "User feedbacks"; } }

        public ZUserFeedbacks()
        {
            InitializeComponent();
        }

        public void Initialize(IValraVoApplication application, IWindowBase window)
        {
            mApplication = application;
            mWindow = window;
        }

        public void OnShown(object parameter)
        {
        }

        private void Send_Click(object sender, RoutedEventArgs e)
        {
            var actions = mApplication.Core.ZSController;

            // A null IsChecked counts as unchecked, so the email text goes out only when the box
            // is ticked; otherwise the contact is an empty string.
            var data = new FeedbackData
            {
                Header = Header.Text,
                Message = Feedback.Text,
                ContactEmail = (EmailEnable.IsChecked ?? false) ? Email.Text : string.Empty
            };

           actions.SendFeedback(data);

            // Closes as soon as SendFeedback returns.
            mWindow.Close();
        }
    }
}
