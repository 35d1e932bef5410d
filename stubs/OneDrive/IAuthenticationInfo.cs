// Stand-in for the OneDrive SDK's IAuthenticationInfo (see ODConnection.cs).
using System;
using System.Threading.Tasks;

namespace OneDrive
{
    /// <summary>
    /// The token a connection signs in with.
    /// </summary>
    public interface IAuthenticationInfo
    {
        string AccessToken { get; }
        string TokenType { get; }
        DateTimeOffset TokenExpiration { get; }
        string RefreshToken { get; }
        string AuthorizationHeaderValue { get; }
        Task<bool> RefreshAccessTokenAsync();
    }
}
