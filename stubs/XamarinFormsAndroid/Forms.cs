// Stand-in for Xamarin.Forms.Forms of Xamarin.Forms.Platform.Android: Init hands Xamarin.Forms the
// platform it runs on (Device.PlatformServices, Device.Info, the idiom, the system resources) and
// registers the renderers the loaded assemblies export (ExportRenderer).
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static Context Context { get; private set; }

        public static bool IsInitialized { get; private set; }

        public static void Init(Context activity, Bundle bundle)
        {
            Context = activity;
            Device.PlatformServices = new AndroidPlatformServices(activity);
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
            Device.Info = new AndroidDeviceInfo(activity);
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, ResourcesProvider>();
            IsInitialized = true;
        }
    }
}
