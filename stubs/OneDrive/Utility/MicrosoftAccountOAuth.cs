// Stand-in for the OneDrive SDK's Microsoft account sign-in: no account service is reached; the
// local user is signed in at once, so the drive (a local folder, see ODConnection.cs) opens.
using System.Threading.Tasks;

namespace OneDrive.Utility
{
    public static class MicrosoftAccountOAuth
    {
        public static Task<AppTokenResult> LoginAuthorizationCodeFlowAsync(string clientId, string clientSecret, string[] scopes, object parentControl)
        {
            return Task.FromResult(new AppTokenResult() { AccessToken = "local", TokenType = "Bearer", AccessTokenExpirationDuration = 3600 });
        }
    }
}
