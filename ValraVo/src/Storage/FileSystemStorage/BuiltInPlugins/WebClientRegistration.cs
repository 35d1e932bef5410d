/*
 * Holds a factory for IWebClient instances, internal to the assembly; it stays null until
 * assigned.
 */
using System;

namespace ValraVo.Storage.FileSystemStorage.BuiltInPlugins
{
    public static class WebClientRegistration
    {
        internal static Func<IWebClient> CreateWebClient;
    }
}
