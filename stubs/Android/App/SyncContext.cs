// Stand-in for the main thread's SynchronizationContext of Mono.Android: what is posted to it
// (an await's continuation, say) runs on the main Looper.
using System.Threading;
using Android.OS;

namespace Android.App
{
    sealed class SyncContext : SynchronizationContext
    {
        public override void Post(SendOrPostCallback d, object state)
        {
            new Handler(Looper.MainLooper).Post(() => d(state));
        }
    }
}
