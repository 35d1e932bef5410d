// Stand-in for the OneDrive SDK's WrappedHttpClientRequest: a web request handed on to
// System.Net.Http.HttpClient.
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace OneDrive.Http
{
    public class WrappedHttpClientRequest
    {
        readonly Uri mAddress;

        public string Method { get; set; } = "GET";

        public WrappedHttpClientRequest(Uri address)
        {
            mAddress = address;
        }

        public async Task<WrappedHttpClientResponse> GetResponseAsync()
        {
            using (var client = CustomImplementation.CreateHttpClient())
            {
                var response = await client.SendAsync(new HttpRequestMessage(new HttpMethod(Method), mAddress));
                var body = await response.Content.ReadAsByteArrayAsync();
                return new WrappedHttpClientResponse(response, body);
            }
        }
    }
}
