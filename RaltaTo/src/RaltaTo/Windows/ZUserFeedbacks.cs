/*
 * Feedback form inside a scroll view. It holds a header entry, a description editor, an optional
 * reply email gated by a switch, and a Send button. Initialize must be called before Send is
 * pressed, because sending uses the stored application and window. Send collects the form into a
 * FeedbackData, passes it to ZSController.SendFeedback and then closes the window.
 */
using System;
using RaltaTo.Classes.Primitives;
using ValraVo;
using ValraVo.WindowsManager;
using ValraVo.WindowsManager.Windows;
using Xamarin.Forms;
using ValraVo.Network;
using RaltaTo.Classes;

namespace RaltaTo.Windows
{
    class ZUserFeedbacks : ScrollView, IWindowUserFeedbacks
    {
        public string Title
        {
            get { return "User feedbacks"; }
        }

        IValraVoApplication mApplication;
        IWindowBase mWindow;
        internal ZLabel HeaderLabel;
        internal ZEntry Header;
        internal ZLabel FeedbackLabel;
        internal ZEditor Feedback;
        internal Switch EmailEnable;
        internal ZEntry Email;
        internal ZButton Send;



        StackLayout stack;
        public ZUserFeedbacks()
        {
            #region Layout

            stack = new StackLayout();
            Content = stack;

            // Header
            HeaderLabel = new ZLabel();
            // Order in the stack comes from the Add calls. The row numbers only matter if these
            // views are moved into a Grid.
            Grid.SetRow(HeaderLabel, 0);
            HeaderLabel.Text = "Header";
            stack.Children.Add(HeaderLabel);

            Header = new ZEntry();
            Header.Text = "Feedback header here";
            Grid.SetRow(Header, 1);
            stack.Children.Add(Header);

            // Feedback
            FeedbackLabel = new ZLabel();
            Grid.SetRow(FeedbackLabel, 2);
            FeedbackLabel.Text = "Description";
            stack.Children.Add(FeedbackLabel);

            Feedback = new ZEditor();
            Feedback.Text = "Feedback description here";
            Feedback.HeightRequest = 500d.XSize();
            Feedback.MinimumHeightRequest = 500d.XSize();
            Grid.SetRow(Feedback, 3);
            stack.Children.Add(Feedback);

            ZLabel label = new ZLabel();
            label.Text = "Let us reply to you on this email";
            Grid.SetRow(label, 4);
            stack.Children.Add(label);

            Grid grid = new Grid();
            // The switch gets a fixed column of 130 scaled units, and the email entry takes the
            // remaining width.
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = 130d.XSize() });
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(70, GridUnitType.Star) });
            Grid.SetRow(grid, 5);
            stack.Children.Add(grid);

            EmailEnable = new Switch();
            EmailEnable.Toggled += EmailEnable_Toggled;
            Grid.SetColumn(EmailEnable, 0);
            grid.Children.Add(EmailEnable);

            Email = new ZEntry();
            Email.Text = "YourEmail@email.com";
            // The entry starts disabled to match the switch, which starts off.
            Email.IsEnabled = false;
            Grid.SetColumn(Email, 1);
            grid.Children.Add(Email);

            Send = new ZButton();
            Send.ZBackgroundColor = GlobalColors.GreenButtonColor;
            Grid.SetRow(Send, 6);
            Send.Text = "Send";
            Send.Clicked += Send_Clicked;
            stack.Children.Add(Send);

            #endregion
        }

        private void EmailEnable_Toggled(object sender, ToggledEventArgs e)
        {
            // Keeps the email entry editable only while the switch is on.
            Email.IsEnabled = EmailEnable.IsToggled;
        }

        private void Send_Clicked(object sender, EventArgs e)
        {
            string message;
            message = Feedback.Text;

            // ContactEmail is sent even when Contact is false, so whoever reads the data must
            // check Contact before using the address.
            mApplication.Core.ZSController.SendFeedback(new FeedbackData()
            {
                Header = Header.Text,
                Message = message,
                Contact = EmailEnable.IsToggled,
                ContactEmail = Email.Text
            });

            // Close runs only after SendFeedback returns, so an exception there leaves the window
            // open.
            mWindow.Close();
        }

        public void Initialize(IValraVoApplication application, IWindowBase window)
        {
            mApplication = application;
            mWindow = window;
        }

        /// <summary>
        /// Nothing is reset here, so the form keeps whatever text it already held.
        /// </summary>
        public void OnShown(object parameter)
        {

        }
    }
}
