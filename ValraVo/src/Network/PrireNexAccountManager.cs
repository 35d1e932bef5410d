/*
 * Links the host application's embedded web browser to the account and store web pages. Initialize
 * subscribes to the browser's URI changes and loads the Manage page. Each new URI is checked for
 * query parameters: these report a login or logout to the toolbar, or open the store window for a
 * product. Error reports and feedback are sent as form posts to addresses built from WebPage.
 * Initialize must run before the other members, because they all use mApplication.
 */
using System;
using System.Linq;
using ValraVo.ApplicationInterface;
using ValraVo.Network.WebServices;

namespace ValraVo.Network
{
    public class PrireNexAccountManager : IInternalEngineClass
    {
        private IValraVoApplication mApplication;
        internal StoreBrowser StoreBrowser { get; private set; }
        /// <summary>
        /// Overwritten on every URI change, so it holds null after any page without a LoggedAs
        /// parameter.
        /// </summary>
        private string mCurrentLogedInUser;

        /// <summary>
        /// GetUrl appends controller names straight onto this value, so it and any value given to
        /// WebPage must end with '/'.
        /// </summary>
        internal const string PrireNexWebPage = "http://prirenex.example/";

        /// <summary>
        /// Setting: the base address of the web services (PrireNexWebPage unless set).
        /// </summary>
        public static string WebPage = PrireNexWebPage;

        public PrireNexAccountManager()
        {
            StoreBrowser = new StoreBrowser();
        }

        public void Initialize(IValraVoApplication application)
        {
            // Memorize the application reference.
            mApplication = application;
            // The handler is added before the first redirect below, so the URI of the first page
            // is handled as well.
            application.Core.ZSController.HostApplication.Webbrowser.OnWebUriChanged += new EventHandler<WebUriChanged>(Webbrowser_OnWebUriChanged);
            StoreBrowser.Initialize(application);
            // Load the page.
            application.Core.ZSController.HostApplication.Webbrowser.Redirect(GetUrl("Manage"));
        }

        internal void ShowCurrentUserWebpage()
        {
            mApplication.Core.ZSController.HostApplication.Webbrowser.Redirect(GetUrl("Manage"));
        }

        /// <summary>
        /// Only the first parameter found is acted on, in this order: LoggedAs, LoggedOut,
        /// productId, StoreFile. int.Parse throws if a product value is not a whole number.
        /// </summary>
        private void Webbrowser_OnWebUriChanged(object sender, WebUriChanged e)
        {
            string loggedAs = GetParameterValue(e.Uri, "LoggedAs");
            string loggedOut = GetParameterValue(e.Uri, "LoggedOut");
            string productZip = GetParameterValue(e.Uri, "productId");
            string productFile = GetParameterValue(e.Uri, "StoreFile");
            
            // Set before the checks below, so a logout or a product page also clears the stored
            // user name.
            mCurrentLogedInUser = loggedAs;

            if (loggedAs != null)
            {
                mApplication.Core.ZSController.HostApplication.ToolbarInterface.OnLoggedAs(loggedAs);
            }
            else if (loggedOut != null)
            {
                mApplication.Core.ZSController.HostApplication.ToolbarInterface.OnLoggedAs(null);
            }
            else if (productZip != null)
            {
                int id = int.Parse(productZip);
                mApplication.Core.PrireNexAccount.StoreBrowser.ShowDialogAndDownloadProductZip(id);
            }
            else if (productFile != null)
            {
                int id = int.Parse(productFile);
                mApplication.Core.PrireNexAccount.StoreBrowser.ShowDialogAndDownloadProductFile(id);
            }
        }

        private static string GetParameterValue(string uri, string parameter)
        {
            string parameterEquals = parameter + "=";

            if (uri.Contains(parameterEquals))
            {
                int parameterStartAtIndex = uri.IndexOf(parameterEquals);
                string value = uri.Substring(parameterStartAtIndex + parameterEquals.Length);

                if (value.Contains("&"))
                {
                    int ampersandIndex = value.IndexOf("&");
                    value = value.Substring(0, ampersandIndex);
                }

                // Only %40 is decoded, so other percent-escapes are returned as they are.
                return value.Replace("%40", "@");
            }
            return null;
        }

        /// <summary>
        /// For example, with the default WebPage, "Manage" becomes the base address followed by
        /// "Manage".
        /// </summary>
        private string GetUrl(string controller)
        {
            return WebPage + controller;
        }

        public void SendErrorReport(Exception exception)
        {
            // Create post url.
            string url = GetUrl("SendData/CrashReport");

            // Send request.
            mApplication.Core.ZSController.HostApplication.Webbrowser.Post(url,
                new PostParameter("ExceptionName", exception.GetType().Name),
                new PostParameter("ExceptionMessage", exception.Message),
                new PostParameter("StrackTrace", exception.StackTrace),
                new PostParameter("AdditionalInformation", GetAdditional(exception))
                );
        }

        private static string GetAdditional(Exception exception)
        {
            // AdditionalInformation is an empty string unless there is an inner exception, and
            // only that inner exception's message is added.
            if (exception.InnerException == null) return string.Empty;
            return "InnerExceptionMessage: " + exception.InnerException.Message;
        }

        public void SendFeedback(FeedbackData feedback)
        {
            string url = GetUrl("SendData/Feedback");

            // Send request.
            mApplication.Core.ZSController.HostApplication.Webbrowser.Post(url,
                new PostParameter("Header", feedback.Header),
                new PostParameter("Message", feedback.Message),
                new PostParameter("Contact", feedback.Contact ? "1" : "0"),
                new PostParameter("ContactEmail", feedback.ContactEmail)
                );
        }
    }
}
