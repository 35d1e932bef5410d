// Stand-in for Xamarin.Forms.Platform.Android.FormsApplicationActivity: the activity that shows a
// Xamarin.Forms Application. Its main page appears once the activity's setup has run (on the next
// turn of the main Looper) and disappears when the activity is destroyed; the activity's start,
// stop and restart reach the Application as SendStart, SendSleep and SendResume.
using System;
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
            new Handler(Looper.MainLooper).Post(ShowMainPage);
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
            Finish();
            base.OnDestroy();
        }
    }
}
