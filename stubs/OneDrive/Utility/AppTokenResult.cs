// Stand-in for the OneDrive SDK's AppTokenResult (see MicrosoftAccountOAuth.cs).
namespace OneDrive.Utility
{
    /// <summary>
    /// The token a sign-in hands back.
    /// </summary>
    public class AppTokenResult
    {
        public string AccessToken { get; set; }
        public string TokenType { get; set; }
        public string RefreshToken { get; set; }
        /// <summary>
        /// Seconds the access token lasts.
        /// </summary>
        public int AccessTokenExpirationDuration { get; set; }
    }
}
