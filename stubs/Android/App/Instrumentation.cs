// Stand-in for Android.App.Instrumentation (Mono.Android): how Android calls an activity's
// lifecycle methods; its UiAutomation takes screenshots.
using Android.OS;

namespace Android.App
{
    public class Instrumentation
    {
        public UiAutomation UiAutomation { get; } = new UiAutomation();

        public void CallActivityOnCreate(Activity activity, Bundle icicle)
        {
            activity.OnCreate(icicle);
        }

        public void CallActivityOnStart(Activity activity)
        {
            activity.OnStart();
        }

        public void CallActivityOnResume(Activity activity)
        {
            activity.OnResume();
        }

        public void CallActivityOnPause(Activity activity)
        {
            activity.OnPause();
        }

        public void CallActivityOnStop(Activity activity)
        {
            activity.OnStop();
        }

        public void CallActivityOnDestroy(Activity activity)
        {
            activity.OnDestroy();
        }
    }
}
