// Stand-in for Xamarin.Forms.Platform.Android.FormsApplicationActivity: the activity that shows a
// Xamarin.Forms Application. Its main page appears once the activity's setup has run (on the next
// turn of the main Looper) and disappears when the activity is destroyed; the activity's start,
// stop and restart reach the Application as SendStart, SendSleep and SendResume. As Android's
// platform renders pages, the Application's pages are platform-enabled as they join it, and the
// activity receives their alerts and action sheets (PopupManager) until it is destroyed.
using System;
using System.Linq;
using Android.App;
using Android.OS;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsApplicationActivity : Activity
    {
        Application mApplication;
        Page mShownPage;
        bool mStopped;

        protected void LoadApplication(Application application)
        {
            if (application == null)
                throw new ArgumentNullException(nameof(application));

            mApplication = application;
            Application.SetCurrentApplication(application);
            PopupManager.Subscribe(this);
            EnablePages(application);
            application.DescendantAdded += Application_DescendantAdded;
            new Handler(Looper.MainLooper).Post(ShowMainPage);
        }

        void Application_DescendantAdded(object sender, ElementEventArgs e)
        {
            EnablePages(e.Element);
        }

        static void EnablePages(Element element)
        {
            var page = element as Page;
            if (page != null)
                page.IsPlatformEnabled = true;
            foreach (var child in ((IElementController)element).LogicalChildren.OfType<Page>())
                EnablePages(child);
        }

        void ShowMainPage()
        {
            if (mApplication == null || mShownPage != null || IsFinishing)
                return;
            mShownPage = mApplication.MainPage;
            mShownPage?.SendAppearing();
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (mStopped)
                mApplication?.SendResume();
            else
                mApplication?.SendStart();
            mStopped = false;
        }

        protected override void OnStop()
        {
            base.OnStop();
            mStopped = true;
            mApplication?.SendSleep();
        }

        protected override void OnDestroy()
        {
            mShownPage?.SendDisappearing();
            mShownPage = null;
            PopupManager.Unsubscribe(this);
            if (mApplication != null)
                mApplication.DescendantAdded -= Application_DescendantAdded;
            Finish();
            base.OnDestroy();
        }
    }
}
