using System.Linq;
using Android.Views;
using MidiFormats;
using PrireNex_3;
using SharpDepend.Classes;
using SharpDepend.XamarinForms.Controls;
using SoundEngine3.AudioFile;
using SoundEngine3.DspPlugins;
using ValraVo.ApplicationInterface;
using ValraVo.TrackArea;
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

        [Fact]
        public void The_instrument_roll_draws_at_its_laid_out_size_and_a_pen_touch_adds_a_note()
        {
            var app = mRig.App;
            // The start shows the track area once the song has loaded; then the user picks the roll.
            mRig.Pump(() => ((Xamarin.Forms.View)app.Core.ZSController.HostApplication.TrackAreaInterface).IsVisible);
            ((MainPage)app.HostWindow).ShowPage<IInstrumentRollInterface>();
            var host = app.Core.ZSController.HostApplication.InstrumentRollInterface.CurrentGraphicsHost;
            var display = (NativeView)host;
            var view = (global::Android.Views.View)display.NativeControl;
            var device = (BuiltInGraphicsHost)host.GraphicsDevice;
            mRig.Pump(() => device.RenderWidth == view.Width && device.BackBuffer.Any(p => p != 0));
            Assert.Equal((display.Width, display.Height), (device.RenderWidth, device.RenderHeight));

            // The user picks the song's instrument and the pen in the roll's tool bar.
            var roll = app.Core.InstrumentAndEventAreaManagerWrapper;
            roll.UseTrack = app.Core.SoundEngine.Sequencer.Tracks.First();
            roll.Tool = ToolButton.Pen;
            var pattern = app.Core.ZSController.SelectedPattern;
            int notes = pattern.Sequences.Sum(s => s.Notes.Count);
            var at = new int[2];
            view.GetLocationOnScreen(at);
            foreach (var action in new[] { MotionEventActions.Down, MotionEventActions.Up })
                mRig.Activity.DispatchTouchEvent(MotionEvent.Obtain(0, 0, action, at[0] + view.Width / 2, at[1] + view.Height / 2, MetaKeyStates.None));
            mRig.Pump(() => pattern.Sequences.Sum(s => s.Notes.Count) > notes);
        }
    }
}
