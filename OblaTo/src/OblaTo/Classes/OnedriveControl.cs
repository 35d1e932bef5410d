/*
 * Connects the open and save windows to OneDrive. The constructor starts an asynchronous sign-in.
 * When a ticket arrives, it builds the helper's connection and raises OnConnected. Until then,
 * IsAuthorizated is false, because the helper only checks whether it holds a connection. Every
 * file call passes straight to the helper with its callback. Those calls need the connection, so
 * they belong after OnConnected.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Controls;
using OneDrive;
using OneDrive.Utility;
using RaltaTo.Shared;
using ValraVo.Storage.FileSystemStorage.BuiltInPlugins;

namespace OblaTo.Classes
{
    /// <summary>
    /// The OneDrive sign-in area of the open and save windows (the desktop twin of the mobile
    /// OnedriveControl): signs in when made, then hands every file call to OnedriveHelper.
    /// </summary>
    class OnedriveControl : Grid, IOnedriveControl
    {
        private readonly OnedriveHelper mOnedriveHelper;

        public event EventHandler OnConnected;

        public OnedriveControl(string clientId, string clientSecret)
        {
            mOnedriveHelper = new OnedriveHelper(clientId, clientSecret);
            // SignIn is async void and is not awaited, so the constructor returns before sign-in
            // finishes and never sees its errors.
            SignIn();
        }

        public bool IsAuthorizated
        {
            get { return mOnedriveHelper.IsAuthorizated; }
        }

        public void ListFiles(string onedrivePath, EventHandler<ListFilesResult> callback) { mOnedriveHelper.ListFiles(onedrivePath, callback); }
        public void ListFolders(string onedrivePath, EventHandler<ListFoldersResult> callback) { mOnedriveHelper.ListFolders(onedrivePath, callback); }
        public void OpenFile(string onedrivePath, EventHandler<OpenFileResult> callback) { mOnedriveHelper.OpenFile(onedrivePath, callback); }
        public void Exist(string onedrivePath, bool isDirectory, EventHandler<ExistResult> callback) { mOnedriveHelper.Exist(onedrivePath, isDirectory, callback); }
        public void UploadFile(Stream localFile, string onedrivePath, EventHandler<UploadFileResult> callback) { mOnedriveHelper.UploadFile(localFile, onedrivePath, callback); }
        /// <summary>
        /// Unlike the other calls, CreateFile also passes this control, which the helper gives to
        /// the OnedriveStream it returns.
        /// </summary>
        public void CreateFile(string onedrivePath, EventHandler<CreateFileResult> callback) { mOnedriveHelper.CreateFile(this, onedrivePath, callback); }
        public void CreateFolder(string onedrivePath, EventHandler<CreateFolderResult> callback) { mOnedriveHelper.CreateFolder(onedrivePath, callback); }

        /// <summary>
        /// A sign-in that gives no ticket leaves the control unconnected.
        /// </summary>
        private async void SignIn()
        {
            AppTokenResult ticket = await MicrosoftAccountOAuth.LoginAuthorizationCodeFlowAsync(
                mOnedriveHelper.ClientId, mOnedriveHelper.ClientSecret, new[] { "wl.skydrive_update" }, this);
            if (ticket == null)
                return;

            // Setting the connection is what makes IsAuthorizated true, so OnConnected is raised
            // only after it and handlers see a usable connection.
            mOnedriveHelper.Connection = new ODConnection("https://api.onedrive.com/v1.0", new Ticket(ticket));
            OnConnected?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The sign-in result as the connection's token; its lifetime counts from the sign-in.
        /// </summary>
        private class Ticket : IAuthenticationInfo
        {
            public Ticket(AppTokenResult result)
            {
                AccessToken = result.AccessToken;
                TokenType = result.TokenType;
                RefreshToken = result.RefreshToken;
                // Expiry counts from local time when the Ticket is built. For example, a duration
                // of 3600 seconds ends one hour after construction.
                TokenExpiration = DateTimeOffset.Now.AddSeconds(result.AccessTokenExpirationDuration);
            }

            public string AccessToken { get; private set; }
            public string TokenType { get; private set; }
            public DateTimeOffset TokenExpiration { get; private set; }
            public string RefreshToken { get; private set; }
            /// <summary>
            /// Joins type and token with one space, for example "bearer" and "abc" give "bearer
            /// abc".
            /// </summary>
            public string AuthorizationHeaderValue { get { return TokenType + " " + AccessToken; } }

            /// <summary>
            /// An expired token means signing in again.
            /// </summary>
            public Task<bool> RefreshAccessTokenAsync()
            {
                // Reports false without changing any token.
                return Task.FromResult(false);
            }
        }
    }
}
