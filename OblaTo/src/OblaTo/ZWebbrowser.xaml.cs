/*
 * Hosts a WPF web browser control as an application page that other code can drive. Initialize
 * registers the control as the host's web browser, after which callers can load pages with
 * Redirect or submit form data with Post. Each completed navigation is reported through
 * OnWebUriChanged, and two buttons added at construction navigate to fixed addresses.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using System.Windows.Interop;
using ValraVo.ApplicationInterface;
using ValraVo;
using ValraVo.Network;
using System.Windows.Forms;

namespace OblaTo
{
    /// <summary>
    /// Interaction logic for ZWebbrowser.xaml
    /// </summary>
    public partial class ZWebbrowser : System.Windows.Controls.UserControl, IWebbrowserInterface, IPage
    {
        private IValraVoApplication mApplication;

        public ZWebbrowser()
        {
            InitializeComponent();

            this.Name = "Webbrowser";

            this.webBrowserCtrl.Navigated += WebBrowserCtrl_Navigated;

            zs3Local_Click(this,null);
            CreateButton("ZS3 Local").Click += zs3Local_Click;
            CreateButton("ZS3 Azure").Click += zs3Azure_Click;

            this.webBrowserCtrl.Source = new Uri("about:blank");
        }

        public string Image
        {
            get
            {
                return "Images/Icons/menu_internet.png";
            }
        }

        public event EventHandler<WebUriChanged> OnWebUriChanged;
        /// <summary>
        /// One WebUriChanged instance is reused for every navigation, so handlers get the same
        /// object with its Uri overwritten each time and should copy the value if they keep it.
        /// </summary>
        private WebUriChanged mWebUriChanged = new WebUriChanged();
        private void WebBrowserCtrl_Navigated(object sender, NavigationEventArgs e)
        {
            // The delegate is copied to a local so a handler removed between the null check and
            // the call cannot cause a null invocation; with no subscribers the Uri is not
            // recorded.
            EventHandler<WebUriChanged> e2 = OnWebUriChanged;
            if (e2 != null)
            {
                this.mWebUriChanged.Uri = e.Uri.ToString();
                e2(this, this.mWebUriChanged);
            }
        }

        public void Initialize(IValraVoApplication application)
        {
            this.mApplication = application;
            // Initialize must run before the host can reach this control as its web browser.
            application.Core.ZSController.HostApplication.Webbrowser = this;
        }

        public void OnFocus()
        {
        }

        public void OnUnfocus()
        {
        }

        private void zs3Local_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.webBrowserCtrl.Navigate(new Uri("http://localhost/"));
        }
        private void zs3Azure_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.webBrowserCtrl.Navigate(new Uri("http://musicweb.example/"));
        }

        public System.Windows.Controls.Button CreateButton(string text)
        {
            System.Windows.Controls.Button retval = new System.Windows.Controls.Button();
            // Two spaces on each side pad the caption, because the button gets no explicit
            // padding.
            retval.Content = "  " + text + "  ";
            this.btnContainer.Children.Add(retval);
            return retval;
        }

        public void Post(string url, params PostParameter[] parameters)
        {
            // A page must already be loaded, because the form is built in the current document;
            // these late-bound calls fail at run time if the document or its body is missing.
            dynamic document = webBrowserCtrl.Document;
            dynamic form = document.createElement("form");
            form.action = url;
            form.method = "post";
            foreach (PostParameter param in parameters)
            {
                // For example, a parameter with Key "a" and Value "1" becomes a text input named a
                // with value 1.
                dynamic input = document.createElement("input");
                input.type = "text";
                input.name = param.Key;
                input.value = param.Value;
                form.appendChild(input);
            }
            dynamic submit = document.createElement("input");
            submit.type = "submit";
            form.appendChild(submit);
            document.body.appendChild(form);
            // Clicking the generated submit button posts the form, so the response replaces the
            // current document and raises Navigated.
            submit.click();
        }
        public void Redirect(string url)
        {
            // An invalid or relative url throws UriFormatException before any navigation starts.
            this.webBrowserCtrl.Source = new Uri(url);
        }
    }
}
