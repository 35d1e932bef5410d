// Stand-in for the OneDrive SDK's Microsoft account sign-in: no account service is reached. The
// sign-in completes for the local user once its control is shown (given a parent, which the
// control reports as a change of its "Parent" property), where the real sign-in page would appear;
// the drive is a local folder (see ODConnection.cs).
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;

namespace OneDrive.Utility
{
    public static class MicrosoftAccountOAuth
    {
        public static Task<AppTokenResult> LoginAuthorizationCodeFlowAsync(string clientId, string clientSecret, string[] scopes, object parentControl)
        {
            var signIn = new TaskCompletionSource<AppTokenResult>();
            var token = new AppTokenResult() { AccessToken = "local", TokenType = "Bearer", AccessTokenExpirationDuration = 3600 };
            var control = parentControl as INotifyPropertyChanged;
            if (control == null)
            {
                signIn.SetResult(token);
                return signIn.Task;
            }
            PropertyChangedEventHandler shown = null;
            shown = (sender, e) =>
            {
                if (e.PropertyName != "Parent")
                    return;
                control.PropertyChanged -= shown;
                // On the UI thread's next turn where there is one, so the sign-in does not
                // complete inside the call that shows the control.
                var context = SynchronizationContext.Current;
                if (context != null)
                    context.Post(state => signIn.TrySetResult(token), null);
                else
                    signIn.TrySetResult(token);
            };
            control.PropertyChanged += shown;
            return signIn.Task;
        }
    }
}
