// Stand-in for Xamarin.Forms.Platform.Android.FormsApplicationActivity: the activity that shows a
// Xamarin.Forms Application. Its main page appears once the activity's setup has run (on the next
// turn of the main Looper), as the content of the activity's window (PlatformRenderer: the page's
// views with registered renderers get them), and disappears when the activity is destroyed; the
// activity's start, stop and restart reach the Application as SendStart, SendSleep and SendResume;
// the back key goes to the page's navigation first (a pushed page is popped). As Android's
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
        PlatformRenderer mPlatform;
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
            application.DescendantRemoved += Application_DescendantRemoved;
            new Handler(Looper.MainLooper).Post(ShowMainPage);
        }

        void Application_DescendantAdded(object sender, ElementEventArgs e)
        {
            EnablePages(e.Element);
            mPlatform?.Add(e.Element);
        }

        void Application_DescendantRemoved(object sender, ElementEventArgs e)
        {
            mPlatform?.Remove(e.Element);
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
            if (mShownPage == null)
                return;
            mPlatform = new PlatformRenderer(this, mShownPage);
            SetContentView(mPlatform);
            mShownPage.SendAppearing();
        }

        /// <summary>
        /// The shown page's navigation takes the press first (a pushed page is popped); a press it
        /// leaves goes to Android (the activity finishes).
        /// </summary>
        public override void OnBackPressed()
        {
            if (mShownPage != null && mShownPage.SendBackButtonPressed())
                return;
            base.OnBackPressed();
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
            mPlatform?.Dispose();
            mPlatform = null;
            PopupManager.Unsubscribe(this);
            if (mApplication != null)
            {
                mApplication.DescendantAdded -= Application_DescendantAdded;
                mApplication.DescendantRemoved -= Application_DescendantRemoved;
            }
            Finish();
            base.OnDestroy();
        }
    }
}
