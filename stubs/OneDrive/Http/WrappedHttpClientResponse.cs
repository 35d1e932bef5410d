// Stand-in for the OneDrive SDK's WrappedHttpClientResponse (see WrappedHttpClientRequest.cs).
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace OneDrive.Http
{
    /// <summary>
    /// A response read whole: its body is a seekable stream with a length.
    /// </summary>
    public class WrappedHttpClientResponse
    {
        readonly byte[] mBody;

        public string ContentType { get; private set; }
        public Dictionary<string, string> ContentHeaders { get; private set; }

        internal WrappedHttpClientResponse(HttpResponseMessage response, byte[] body)
        {
            mBody = body;
            var type = response.Content.Headers.ContentType;
            ContentType = type != null ? type.ToString() : null;
            ContentHeaders = response.Content.Headers.ToDictionary(h => h.Key, h => string.Join(",", h.Value));
        }

        public Task<Stream> GetResponseStreamAsync()
        {
            return Task.FromResult<Stream>(new MemoryStream(mBody, false));
        }
    }
}
