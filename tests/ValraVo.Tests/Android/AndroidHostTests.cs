/*
 * Drives the running app on Android through one shared AndroidRig: its App, its Activity, and
 * Pump, which is handed the condition each step waits for. The checks cover startup, playback
 * heard at the master mixer channel, rendering the startup song to a WAV file, and keeping the
 * same app and core when the activity is destroyed and created again. They also cover pen touches
 * in the instrument roll and the track area. A touch is a MotionEvent dispatched to the activity
 * at the view's screen origin plus the screen position the area computes for a tick and a vertical
 * value, so these tests show their view and wait for its camera to settle first.
 */
using System;
using System.Linq;
using Android.Views;
using MidiFormats;
using PrireNex_3;
using SharpDepend.Classes;
using SharpDepend.XamarinForms.Controls;
using SoundEngine3.AudioFile;
using SoundEngine3.DspPlugins;
using SoundEngine3.SequenceContent;
using ValraVo.ApplicationInterface;
using ValraVo.TrackArea;
using ValraVo.Utils;
using Xamarin.Forms;
using Xamarin.InAppBilling;
using Xunit;

namespace ValraVo.Tests.Android
{
    /// <summary>
    /// xUnit runs no two tests of the "SoundEngine" collection at once, and IClassFixture gives
    /// every test here the same AndroidRig, so all of them work on one app and its song.
    /// </summary>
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
            // The purchase is added after the app's own licence has already been checked as demo;
            // a new License built on the activity is then expected to see it.
            BillingAccount.AddPurchase("fullversion");
            try
            {
                var license = new Raltato.Droid.Wrappers.License(mRig.Activity);
                // The condition is the new licence's IsFullVersion; LicenseManager's licence is
                // not checked again.
                mRig.Pump(() => license.IsFullVersion);
            }
            finally
            {
                // Runs even when the wait fails: the test purchase is dropped, and the "k" entry
                // of the "zslf" preferences is set to null, which Android's editor treats as
                // removing it.
                BillingAccount.Clear();
                mRig.Activity.GetSharedPreferences("zslf", global::Android.Content.FileCreationMode.Private).Edit().PutString("k", null).Apply();
            }
        }

        /// <summary>A note of the given length on the song's instrument, in the first pattern, placed at the song's start for four beats.</summary>
        void AddNoteAtTheSongsStart(double length)
        {
            var core = mRig.App.Core;
            var sequencer = core.SoundEngine.Sequencer;
            Pattern pattern = sequencer.Patterns[0];
            // The note starts at tick 0 of a new sequence that ties the first track to the first
            // pattern; the reference then places that pattern at tick 0 for PpqResolution * 4
            // ticks.
            core.ZSController.AddNote(sequencer.CreateSequence(sequencer.Tracks[0], pattern), 0, length, 60, 127);
            core.ZSController.CreateReference(pattern, 0, core.Time.PpqResolution * 4, 0);
        }

        [Fact]
        public void Play_advances_the_song_and_its_notes_sound_through_the_mixer()
        {
            var core = mRig.App.Core;
            double beat = core.Time.PpqResolution;
            // A note four beats long fills the whole four-beat reference, so sound is expected
            // wherever the play position falls inside it.
            AddNoteAtTheSongsStart(beat * 4);

            core.ZSController.Play();
            double peak = 0;
            try
            {
                // peak is assigned inside the condition, so the loudest left sample seen over all
                // polls is kept even if one poll catches a quiet buffer; the wait ends once a
                // sample above 0.01 has been seen and play has passed the first beat.
                mRig.Pump(() => (peak = System.Math.Max(peak, core.SoundEngine.Mixerboard.MasterMixerChannel.VisualatorAudioLeft.Max(System.Math.Abs))) > 0.01 && core.Time.PpqPosition > beat);
            }
            finally
            {
                // Stopping in finally leaves the sequencer stopped even when the wait fails.
                core.ZSController.Stop();
            }
        }

        [Fact]
        public void Render_song_ends_after_the_songs_cycle_with_the_song_in_the_wav_file()
        {
            var core = mRig.App.Core;
            AddNoteAtTheSongsStart(core.Time.PpqResolution);
            // Rendering is started through the controller of the album properties window, so the
            // window is opened first; Single() throws if no such window is open, or more than one
            // is.
            core.ZSController.ShowAlbumPropertiesWindow(core.CurrentAlbum);
            string wav = System.IO.Path.GetDirectoryName(core.CurrentSong.FromAlbumFilePath) + "/StartupAlbum - StartupAlbum.wav";

            core.Windows.AlbumPropertiesControls.Single().Controller.StartStopRender();
            // The render counts as finished once the core's loading state is back at Ready.
            mRig.Pump(() => core.LoadingState == RaltaTo.Core.LoadingState.Ready);

            // The expected length is 4 × 60 / 130 ≈ 1.846 s, with up to 0.05 s more allowed; the
            // one-beat note lies inside it.
            using (var file = new NAudio.Wave.WaveFileReader(wav))
            {
                // The startup album's cycle is four beats at 130 bpm.
                Assert.InRange(file.TotalTime.TotalSeconds, 4 * 60.0 / 130, 4 * 60.0 / 130 + 0.05);
                // Only the first channel of each frame is read, and any sample above 0.01 counts
                // as the note being heard.
                float peak = 0;
                for (float[] frame; (frame = file.ReadNextSampleFrame()) != null;)
                    peak = System.Math.Max(peak, System.Math.Abs(frame[0]));
                Assert.True(peak > 0.01f);
            }
            System.IO.File.Delete(wav);
            // The WAV file is deleted and the window closed, so later tests find neither.
            core.Windows.CloseWindowIfOpen<ValraVo.WindowsManager.Windows.IAlbumPropertiesContainerWindow>();
        }

        [Fact]
        public void A_recreated_activity_reuses_the_running_app()
        {
            var app = mRig.App;
            var core = app.Core;
            // Destroying the activity stops the audio manager, but the App and its core stay
            // alive.
            mRig.Destroy();
            Assert.False(core.SoundEngine.AudioManager.Started);

            // Creating the activity again finds the same Application and core and starts audio
            // again.
            mRig.Create();
            Assert.Same(app, Application.Current);
            Assert.Same(app, App.Instance);
            Assert.Same(core, app.Core);
            Assert.True(core.SoundEngine.AudioManager.Started);
        }

        [Fact]
        public void The_instrument_roll_shown_after_notes_were_added_has_them_in_view_and_draws_each_frame_after_a_pen_touch()
        {
            var app = mRig.App;
            var core = app.Core;
            var track = core.SoundEngine.Sequencer.Tracks.First();
            double beat = core.Time.PpqResolution;
            // The start shows the track area once the song has loaded. While the roll is hidden a
            // new pattern gets two notes on the song's instrument, and the user picks the song's
            // first pattern, then the new one and the instrument; the roll's camera settles.
            mRig.Pump(() => ((Xamarin.Forms.View)core.ZSController.HostApplication.TrackAreaInterface).IsVisible);
            Pattern pattern = core.ZSController.CreatePattern("Roll");
            Sequence sequence = core.SoundEngine.Sequencer.CreateSequence(track, pattern);
            core.ZSController.AddNote(sequence, beat * 5, beat, 60, 127);
            core.ZSController.AddNote(sequence, beat * 7, beat, 64, 127);
            core.ZSController.SelectedPattern = core.SoundEngine.Sequencer.Patterns[0];
            core.ZSController.SelectedPattern = pattern;
            core.InstrumentAndEventAreaManagerWrapper.UseTrack = track;
            var area = core.InstrumentAndEventAreaManagerWrapper.InstrumentAreaManager;
            // The roll is still hidden here; its camera has to settle on the chosen pattern before
            // the page is shown.
            mRig.Pump(() => !area.IsCameraInAnimation);

            // Then the user opens the roll: it draws at its laid-out size with the notes filling it.
            ((MainPage)app.HostWindow).ShowPage<IInstrumentRollInterface>();
            var host = core.ZSController.HostApplication.InstrumentRollInterface.CurrentGraphicsHost;
            var display = (NativeView)host;
            var view = (global::Android.Views.View)display.NativeControl;
            var device = (BuiltInGraphicsHost)host.GraphicsDevice;
            var at = new int[2];
            // Reads the view's on-screen pixels from a screenshot; it also fills at, the view's
            // screen origin, which the touch coordinates read.
            int[] Shown()
            {
                view.GetLocationOnScreen(at);
                var shown = new int[view.Width * view.Height];
                mRig.Android.UiAutomation.TakeScreenshot().GetPixels(shown, 0, view.Width, at[0], at[1], view.Width, view.Height);
                return shown;
            }
            mRig.Pump(() => device.BackBuffer.Any(p => p != 0) && !area.IsCameraInAnimation);
            Assert.Equal((display.Width, display.Height), (device.RenderWidth, device.RenderHeight));
            // The notes span beats 5 to 6 and 7 to 8, so the camera that frames them puts beat 5
            // in the view's left half and beat 8 in its right half.
            Assert.InRange(area.GetScreenPositionX(beat * 5), 0, view.Width / 2);
            Assert.InRange(area.GetScreenPositionX(beat * 8), view.Width / 2, view.Width);
            Assert.InRange(area.GetScreenPositionY(60.5), 0, view.Height);
            Assert.InRange(area.GetScreenPositionY(64.5), 0, view.Height);

            // A pen touch between the notes adds one, and the roll's view draws the frame that shows it.
            core.InstrumentAndEventAreaManagerWrapper.Tool = ToolButton.Pen;
            // The notes are copied now, so Except can find the one the pen adds.
            var notes = sequence.Notes.ToList();
            // Shown must run before the touches because it fills at. The Down and the Up land at
            // beat 6.5 and 62.5, between the note at beat 5 (60) and the note at beat 7 (64).
            int[] before = Shown();
            foreach (var action in new[] { MotionEventActions.Down, MotionEventActions.Up })
                mRig.Activity.DispatchTouchEvent(MotionEvent.Obtain(0, 0, action, at[0] + (float)area.GetScreenPositionX(beat * 6.5), at[1] + (float)area.GetScreenPositionY(62.5), MetaKeyStates.None));
            // Each poll takes a new screenshot; the wait ends when a note has been added and the
            // screen matches the back buffer but differs from the earlier pixels.
            mRig.Pump(() => sequence.Notes.Count > notes.Count && Shown() is var shown && shown.SequenceEqual(device.BackBuffer) && !shown.SequenceEqual(before));
            Note note = sequence.Notes.Except(notes).Single();
            // The new note starts at the touched beat, 6.5, and is one beat long.
            Assert.Equal((beat * 6.5, beat), (note.Start, note.Length));
        }

        [Fact]
        public void The_track_areas_pen_places_a_reference_and_a_drag_moves_it()
        {
            var app = mRig.App;
            ((MainPage)app.HostWindow).ShowPage<ITrackAreaInterface>();
            var view = (global::Android.Views.View)((NativeView)app.Core.ZSController.HostApplication.TrackAreaInterface.CurrentGraphicsHost).NativeControl;
            var area = app.Core.TrackAreaManager;
            mRig.Pump(() => ((Xamarin.Forms.View)app.Core.ZSController.HostApplication.TrackAreaInterface).IsVisible && area.GraphicsHost.GraphicsDevice.RenderWidth == view.Width);
            // A camera bound asked for before the area had a size comes 100 ms later.
            bool settled = false;
            // Pumping until this post runs lets the delayed camera bound arrive before the bound
            // set below.
            app.Core.PoolDelayed.AddPost(() => settled = true, TimeSpan.FromMilliseconds(100));
            mRig.Pump(() => settled);
            var references = app.Core.SoundEngine.Sequencer.References.ToList();
            // The user pinches the area to sixteen beats over eight tracks and takes the pen.
            double beat = app.Core.Time.PpqResolution;
            area.SetCameraBound(0, beat * 16, 0, 8);
            area.Tool = ToolButton.Pen;
            var at = new int[2];
            view.GetLocationOnScreen(at);
            int ticks = 0;
            app.Core.OnGUIUpdate += () => ticks++;
            // The touches use Y 5.5, which the placed reference is expected to turn into
            // TrackStationIndex 5.
            void Send(MotionEventActions action, double tick) =>
                mRig.Activity.DispatchTouchEvent(MotionEvent.Obtain(0, 0, action, at[0] + (float)area.GetScreenPositionX(tick), at[1] + (float)area.GetScreenPositionY(5.5), MetaKeyStates.None));
            // Each touch is taken on the next GUI ticks.
            void Touch(MotionEventActions action, double tick)
            {
                Send(action, tick);
                // If ticks is 10 when the event is sent, the wait ends at 12, so at least two GUI
                // updates follow each touch.
                int now = ticks;
                mRig.Pump(() => ticks > now + 1);
            }

            Touch(MotionEventActions.Down, beat * 8.5);
            Touch(MotionEventActions.Up, beat * 8.5);
            mRig.Pump(() => app.Core.SoundEngine.Sequencer.References.Count > references.Count);
            Reference placed = app.Core.SoundEngine.Sequencer.References.Except(references).Single();
            // The start is read back, not taken to be 8.5, and the drag below is measured from it.
            double start = placed.Start;
            Assert.Equal((short)5, placed.TrackStationIndex);

            // The press and its first two moves come between two polls.
            Send(MotionEventActions.Down, start + beat / 2);
            // The Down and this Move go out with no wait between them, and the loop's first Move,
            // to +2.5 beats, follows before its wait, so three events arrive between two polls.
            Send(MotionEventActions.Move, start + beat / 2 + beat);
            for (int i = 2; i <= 4; i++)
                Touch(MotionEventActions.Move, start + beat / 2 + beat * i);
            Touch(MotionEventActions.Up, start + beat / 2 + beat * 4);
            // The pointer went from start + 0.5 beat to start + 4.5 beats, so the reference moves
            // by four beats; this holds only if the moves that came between polls all count.
            Assert.Equal(start + beat * 4, placed.Start);
        }
    }
}
