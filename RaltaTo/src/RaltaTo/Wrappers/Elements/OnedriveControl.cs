/*
 * Connects to OneDrive and forwards file operations to an OnedriveHelper. The constructor builds
 * the helper from a client id and secret and starts sign-in. Sign-in runs the
 * MicrosoftAccountOAuth authorization code flow with this control as the host. If a ticket comes
 * back, it sets the helper's ODConnection and raises OnConnected. The file methods pass a path and
 * a callback to the helper, and results arrive only through those callbacks. OAuthTicket adapts
 * the token result to IAuthenticationInfo for the connection.
 */
namespace RaltaTo.Wrappers.Elements
{
    using System;
    using ValraVo;
    using ValraVo.Storage.FileSystemStorage.BuiltInPlugins;
    using Xamarin.Forms;
    using Shared;
    using OneDrive;
    using SoundEngine3.AudioContent;
    using SoundEngine3.AudioProcessing;
    using OneDrive.Utility;
    using System.IO;
    using System.Runtime.CompilerServices;
    using System.Threading.Tasks;

    class OnedriveControl : Grid, IOnedriveControl
    {
        public event EventHandler OnConnected;
        OnedriveHelper mOnedriveHelper;
        /// <summary>
        /// This reads the helper's state. The helper is created in the constructor, so the property
        /// can be read from construction on.
        /// </summary>
        public bool IsAuthorizated
        {
            get { return mOnedriveHelper.IsAuthorizated; }
        }

        /// <summary>
        /// InitializeComponent points ContentPanel at this control itself.
        /// </summary>
        public Grid ContentPanel { get; internal set; }

        public OnedriveControl(string clientId, string clientSecret)
        {
            this.InitializeComponent();
            mOnedriveHelper = new OnedriveHelper(clientId, clientSecret);
            // SignIn is async void, so the constructor returns at its first pending await.
            // OnConnected marks the point where a connection exists.
            SignIn();
        }

        private void InitializeComponent()
        {
            this.ContentPanel = this;
        }

        /// <summary>
        /// Each operation method returns at once. Any result comes from the helper through the
        /// callback, not from the method.
        /// </summary>
        public async void ListFiles(string onedrivePath, EventHandler<ListFilesResult> callback)
        {
            this.mOnedriveHelper.ListFiles(onedrivePath, callback);
        }      

        public async void ListFolders(string onedrivePath, EventHandler<ListFoldersResult> callback)
        {
            this.mOnedriveHelper.ListFolders(onedrivePath, callback);
        }

        public async void OpenFile(string onedrivePath, EventHandler<OpenFileResult> callback)
        {
            this.mOnedriveHelper.OpenFile(onedrivePath, callback);
        }


        public async void Exist(string onedrivePath, bool isDirectory, EventHandler<ExistResult> callback)
        {
            this.mOnedriveHelper.Exist(onedrivePath, isDirectory, callback);
        }

        public async void UploadFile(Stream localFile, string onedrivePath, EventHandler<UploadFileResult> callback)
        {
            this.mOnedriveHelper.UploadFile(localFile, onedrivePath, callback);
        }

        /// <summary>
        /// Unlike the other operations, CreateFile also passes this control to the helper.
        /// </summary>
        public async void CreateFile(string onedrivePath, EventHandler<CreateFileResult> callback)
        {
            this.mOnedriveHelper.CreateFile(this, onedrivePath, callback);
        }

        public async void CreateFolder(string onedrivePath, EventHandler<CreateFolderResult> callback)
        {
            this.mOnedriveHelper.CreateFolder(onedrivePath, callback);
        }
        
        private async void SignIn()
        {
            var scopes = new string[] { "wl.skydrive_update" };
            // A null ticket means sign-in gave no token. The method returns without a connection
            // and without raising OnConnected.
            var ticket = await MicrosoftAccountOAuth.LoginAuthorizationCodeFlowAsync(this.mOnedriveHelper.ClientId, this.mOnedriveHelper.ClientSecret, scopes, this);
            if (ticket == null)
            {
                return;
            }

            // The connection is stored on the helper before OnConnected is raised, so handlers can
            // start calling the file methods right away.
            this.mOnedriveHelper.Connection = new ODConnection(
                "https://api.onedrive.com/v1.0",
                new OAuthTicket(ticket));

            if(this.mOnedriveHelper.Connection == null)
            {
                return;
            }

            if(this.OnConnected != null)
            {
                this.OnConnected(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Holds token data in the form IAuthenticationInfo expects. One constructor takes explicit
        /// values and the other copies them from a token result.
        /// </summary>
        public class OAuthTicket : IAuthenticationInfo
        {
            /// <summary>
            /// The token type is always "Bearer" on this path.
            /// </summary>
            public OAuthTicket(string accessToken, DateTimeOffset expirationTime, string refreshToken = null)
            {
                this.AccessToken = accessToken;
                this.TokenExpiration = expirationTime;
                this.TokenType = "Bearer";
                this.RefreshToken = refreshToken;
            }

            /// <summary>
            /// A null result leaves every property at its default.
            /// </summary>
            public OAuthTicket(AppTokenResult ticket)
            {
                this.PopulateOAuthTicket(ticket);
            }

            #region IAuthenticationInfo
            /// <summary>
            /// User's Token
            /// </summary>
            public string AccessToken { get; set; }

            /// <summary>
            /// Token Type
            /// </summary>
            public string TokenType { get; set; }

            /// <summary>
            /// Token Expires Time
            /// </summary>
            public DateTimeOffset TokenExpiration { get; set; }

            /// <summary>
            /// Gets or sets the refresh token.
            /// </summary>
            /// <value>
            /// The refresh token.
            /// </value>
            public string RefreshToken { get; set; }

            /// <summary>
            /// Calling this throws NotSupportedException, so a token is never renewed through this
            /// class.
            /// </summary>
            public async Task<bool> RefreshAccessTokenAsync()
            {
                throw new NotSupportedException();
            }

            private void PopulateOAuthTicket(AppTokenResult newTicket)
            {
                if (newTicket != null)
                {
                    this.AccessToken = newTicket.AccessToken;
                    // The expiry is measured from when the ticket is built. For example, a
                    // duration of 3600 gives now plus one hour.
                    this.TokenExpiration = DateTimeOffset.Now.AddSeconds(newTicket.AccessTokenExpirationDuration);
                    this.TokenType = newTicket.TokenType;
                    this.RefreshToken = newTicket.RefreshToken;
                }
            }

            /// <summary>
            /// Gets the HTTP Authorization Header for use in Service Requests
            /// </summary>
            public string AuthorizationHeaderValue
            {
                get
                {
                    // The header value is the type, a space and the token, for example "Bearer "
                    // followed by the access token.
                    return this.TokenType + " " + this.AccessToken;
                }
            }


            #endregion
        }          
    }
}
