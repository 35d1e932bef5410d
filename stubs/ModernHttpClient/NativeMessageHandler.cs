// Stand-in for ModernHttpClient.NativeMessageHandler (ModernHttpClient, served by no registry): the
// platform's own HTTP stack is HttpClientHandler here.
using System.Net.Http;

namespace ModernHttpClient
{
    public class NativeMessageHandler : HttpClientHandler
    {
    }
}
