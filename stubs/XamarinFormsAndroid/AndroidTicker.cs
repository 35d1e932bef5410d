// Stand-in for the animation ticker of Xamarin.Forms.Platform.Android: while animations run, it
// signals every 16 ms through the main Looper.
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    class AndroidTicker : Ticker
    {
        readonly Handler mHandler = new Handler(Looper.MainLooper);
        int mRun;

        protected override void EnableTimer()
        {
            int run = ++mRun;
            mHandler.PostDelayed(() => Frame(run), 16);
        }

        protected override void DisableTimer()
        {
            ++mRun;
        }

        void Frame(int run)
        {
            if (run != mRun)
                return;
            SendSignals();
            if (run == mRun)
                mHandler.PostDelayed(() => Frame(run), 16);
        }
    }
}
