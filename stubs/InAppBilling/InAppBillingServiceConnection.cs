// Stand-in for Xamarin.InAppBilling.InAppBillingServiceConnection: the connection to the billing
// service, made on the main thread's next turn after Connect, as Android binds a service.
using System;
using Android.App;
using Android.OS;

namespace Xamarin.InAppBilling
{
    /// <summary>
    /// Connect posts to the main looper, which then makes the billing handler, sets Connected and
    /// raises OnConnected; this stub never raises OnInAppBillingError.
    /// </summary>
    public class InAppBillingServiceConnection
    {
        readonly Activity mActivity;

        public InAppBillingServiceConnection(Activity activity, string publicKey)
        {
            mActivity = activity;
        }

        public event Action OnConnected;
        public event Action<InAppBillingErrorType, string> OnInAppBillingError;

        public bool Connected { get; private set; }

        public InAppBillingHandler BillingHandler { get; private set; }

        public void Connect()
        {
            new Handler(Looper.MainLooper).Post(() =>
            {
                BillingHandler = new InAppBillingHandler(mActivity);
                Connected = true;
                OnConnected?.Invoke();
            });
        }

        public void Disconnect()
        {
            if (!Connected)
                return;
            Connected = false;
        }
    }

    public enum InAppBillingErrorType
    {
        BillingNotSupported,
        ServiceUnavailable,
        UnknownError
    }
}
