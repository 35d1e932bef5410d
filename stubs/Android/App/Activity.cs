// Stand-in for Android.App.Activity (Mono.Android): a screen of the app. Android (here the host,
// through Instrumentation) calls its lifecycle methods.
using Android.Content;
using Android.OS;
using Android.Views;

namespace Android.App
{
    public class Activity : Context
    {
        public Activity()
        {
            Window = new Window(this);
        }

        public Window Window { get; private set; }

        public void SetContentView(View view)
        {
            Window.SetContentView(view);
        }

        public bool IsFinishing { get; private set; }

        protected internal virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected internal virtual void OnStart()
        {
        }

        protected internal virtual void OnResume()
        {
        }

        protected internal virtual void OnPause()
        {
        }

        protected internal virtual void OnStop()
        {
        }

        protected internal virtual void OnDestroy()
        {
        }

        protected internal virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }

        public virtual void OnBackPressed()
        {
            Finish();
        }

        public virtual bool DispatchTouchEvent(MotionEvent ev)
        {
            // Always false here; Android passes the event down to the views first.
            return false;
        }

        public virtual void Finish()
        {
            // Only flags it here; Android then destroys the activity.
            IsFinishing = true;
        }
    }
}
