using System.Linq;
using MidiFormats;
using PrireNex_3;
using SoundEngine3.AudioFile;
using SoundEngine3.DspPlugins;
using ValraVo.Utils;
using Xamarin.Forms;
using Xamarin.InAppBilling;
using Xunit;

namespace ValraVo.Tests.Android
{
    [Collection("SoundEngine")]
    public class AndroidHostTests : IClassFixture<AndroidRig>
    {
        readonly AndroidRig mRig;

        public AndroidHostTests(AndroidRig rig)
        {
            mRig = rig;
        }

        [Fact]
        public void OnCreate_brings_up_the_app_with_its_core_plugins_formats_and_the_demo_licence()
        {
            var app = mRig.App;
            Assert.Same(app, Application.Current);
            Assert.Same(app.HostWindow, ((NavigationPage)app.MainPage).CurrentPage);
            Assert.IsType<MainPage>(app.HostWindow);

            // Started on the main page's first appearing: the startup album is open.
            var core = app.Core;
            Assert.Equal("StartupAlbum", core.CurrentSong.SongName);
            Assert.NotNull(core.SoundEngine.DspPluginManager.FindDspInfo("Modulizer", DspType.Synthesizer));
            Assert.Contains(core.ExportFormats, f => f is MidiExporterFormat);
            Assert.Contains(core.ImportFormats, f => f is MidiExporterImporterFormat);
            Assert.Contains(core.SoundEngine.AudioSampleManager.AudioSampleDescriptions, d => d is NOggFileDescription);

            // The billing service has no purchase: the demo. Only the test's own purchase is reported.
            Assert.IsType<Raltato.Droid.Wrappers.License>(LicenseManager.License);
            Assert.False(LicenseManager.IsFullVersion);
            BillingAccount.AddPurchase("fullversion");
            try
            {
                var license = new Raltato.Droid.Wrappers.License(mRig.Activity);
                mRig.Pump(() => license.IsFullVersion);
            }
            finally
            {
                BillingAccount.Clear();
                mRig.Activity.GetSharedPreferences("zslf", global::Android.Content.FileCreationMode.Private).Edit().PutString("k", null).Apply();
            }
        }

        [Fact]
        public void A_recreated_activity_reuses_the_running_app()
        {
            var app = mRig.App;
            var core = app.Core;
            mRig.Destroy();
            Assert.False(core.SoundEngine.AudioManager.Started);

            mRig.Create();
            Assert.Same(app, Application.Current);
            Assert.Same(app, App.Instance);
            Assert.Same(core, app.Core);
            Assert.True(core.SoundEngine.AudioManager.Started);
        }
    }
}
