// Stand-in for the Android platform services of Xamarin.Forms.Platform.Android: the main thread is
// the main Looper's thread, timers and invokes go through its queue; no native views to measure,
// no browser to open.
using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    class AndroidPlatformServices : IPlatformServices
    {
        static readonly Handler sHandler = new Handler(Looper.MainLooper);
        readonly Context mContext;

        public AndroidPlatformServices(Context context)
        {
            mContext = context;
        }

        public bool IsInvokeRequired
        {
            get { return Thread.CurrentThread != Looper.MainLooper.Thread; }
        }

        public OSAppTheme RequestedTheme
        {
            // A fixed value here; Xamarin.Forms reads Android's night mode and gives Light or
            // Dark.
            get { return OSAppTheme.Unspecified; }
        }

        public string RuntimePlatform
        {
            get { return Device.Android; }
        }

        public void BeginInvokeOnMainThread(Action action)
        {
            sHandler.Post(action);
        }

        public Ticker CreateTicker()
        {
            return new AndroidTicker();
        }

        public Assembly[] GetAssemblies()
        {
            return AppDomain.CurrentDomain.GetAssemblies();
        }

        public string GetHash(string input)
        {
            return GetMD5Hash(input);
        }

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
            {
                var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(input));
                return BitConverter.ToString(hash).Replace("-", string.Empty).ToLowerInvariant();
            }
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            // Fixed sizes that ignore targetElementType and useOldSizes, whereas Xamarin.Forms
            // uses both.
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Title: return 24;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Caption: return 12;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name)
        {
            return Color.Default;
        }

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            // The body is returned whatever the status; the Xamarin.Forms version returns null for
            // a response that is not a success.
            var client = new HttpClient();
            var response = await client.GetAsync(uri, cancellationToken).ConfigureAwait(false);
            return await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
        }

        public IIsolatedStorageFile GetUserStoreForApplication()
        {
            return new FolderStorage(Path.Combine(mContext.GetExternalFilesDir(null).AbsolutePath, ".store"));
        }

        /// <summary>
        /// Android would hand the URI to another app; none is installed here.
        /// </summary>
        public void OpenUriAction(Uri uri)
        {
            global::Android.Util.Log.Debug("OpenUri", uri.ToString());
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Action tick = null;
            tick = () =>
            {
                if (callback())
                    sHandler.PostDelayed(tick, (long)interval.TotalMilliseconds);
            };
            sHandler.PostDelayed(tick, (long)interval.TotalMilliseconds);
        }

        public void QuitApplication()
        {
        }

        /// <summary>
        /// No native view stands behind an element here: its size is the size it asks for.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            return new SizeRequest(new Size(Math.Max(0, view.WidthRequest), Math.Max(0, view.HeightRequest)));
        }
    }
}
