// Stand-in for the OneDrive SDK's CustomImplementation hook (see Http/WrappedHttpClientRequest.cs).
using System;
using System.Net.Http;

namespace OneDrive
{
    public static class CustomImplementation
    {
        /// <summary>
        /// Gives the platform's HTTP handler for the web requests; none set: HttpClient's own.
        /// </summary>
        public static event Func<HttpMessageHandler> OnCreateCustomHttpClientHandler;

        internal static HttpClient CreateHttpClient()
        {
            var create = OnCreateCustomHttpClientHandler;
            return create != null ? new HttpClient(create()) : new HttpClient();
        }
    }
}
