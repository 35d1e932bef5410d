// Stand-in for the system resources provider of Xamarin.Forms.Platform.Android, which every
// Xamarin.Forms Application asks for: no system styles.
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    class ResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            return new ResourceDictionary();
        }
    }
}
