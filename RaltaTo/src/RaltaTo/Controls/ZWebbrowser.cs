/*
 * Provides a WebView page that gives the page name and icon path and registers itself as the
 * host's web browser during Initialize.
 */
using RaltaTo.Classes;
using ValraVo.ApplicationInterface;
using System;
using ValraVo.Network;
using Xamarin.Forms;
using ValraVo;

namespace RaltaTo.Controls
{
    class ZWebbrowser : WebView, IWebbrowserInterface, IPage
    {
        public ZWebbrowser()
        {
        }

        private void ZWebbrowser_Navigated(object sender, Xamarin.Forms.WebNavigatedEventArgs e)
        {
            
        }

        public string Name
        {
            get { return "Webbrowser"; }
        }

        public string Image
        {
            get { return "Images/Icons/menu_internet.png"; }
        }

        public void Initialize(IValraVoApplication application)
        {
            // After this assignment the controller holds this view as its browser, so
            // application.Core and its ZSController must already exist.
            application.Core.ZSController.HostApplication.Webbrowser = this;
        }

        public void OnFocus()
        {
        }

        public void OnUnfocus()
        {
        }

        public event EventHandler<WebUriChanged> OnWebUriChanged;

        public void Post(string url, params PostParameter[] parameters)
        {
        }

        public void Redirect(string url)
        {
            
        }
    }
}
