/*
 * Drives the mobile app through a MobileHost the way its user does. Taps are raised on ZButtons
 * found by walking the Xamarin.Forms element tree, and host.Pump is given a condition wherever a
 * result arrives later. Three helpers at the end find things on the main page: DockButtons reads
 * the dock strip in the top bar, OpenMenuEntry taps through the hamburger menu, and Descendants
 * walks a page, including the views of table cells. Tests that answer alerts subscribe to
 * MessagingCenter's alert signal and unsubscribe in finally. Tests that repoint the OneDrive local
 * folder rely on Dispose to put back the value saved at construction.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RaltaTo.Classes.Primitives;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;

namespace ValraVo.Tests.Mobile
{
    /// <summary>The mobile app's jobs as its host drives it: start, the hamburger menu, the demo welcome, the exit prompt, recording, saving on OneDrive, a mixer channel's effects.</summary>
    [Collection("SoundEngine")]
    public class MobileJobTests : System.IDisposable
    {
        /// <summary>
        /// This is read when the instance is built, before any test changes it. xUnit builds a new
        /// instance for each test, so each Dispose restores the folder that test started with.
        /// </summary>
        readonly string oneDriveFolder = OneDrive.ODConnection.LocalFolder;

        public void Dispose() => OneDrive.ODConnection.LocalFolder = oneDriveFolder;

        [Fact]
        public void AppStartsOnMainPageWithItsDocks()
        {
            // The navigator is the app's main page and holds only the main page on its stack, and
            // the startup album is the current album.
            using (var host = new MobileHost())
            {
                Assert.Same(host.App.Navigator, host.App.MainPage);
                Assert.Same(host.Main, Assert.Single(host.App.Navigator.Navigation.NavigationStack));
                Assert.Equal("StartupAlbum", host.App.Core.CurrentAlbum.Filename);

                // The dock order is fixed by the asserted tag list. Index 5 is the Mixerboard
                // button, so clicking it must highlight that button and make the shared mixer
                // board interface the main page's visible base dock.
                var docks = DockButtons(host.Main);
                Assert.Equal(new[] { "TrackArea", "InstrumentRoll", "DrumPatternRoll", "Patterns", "Instruments", "Mixerboard", "PatternOverview", "Library", "AlbumExplorer" }, docks.Select(b => b.Tag));

                docks[5].RaiseClicked();
                Assert.True(docks[5].Highlight);
                // Assert.Same requires the dock to show the very object the host application
                // exposes, not an equal one.
                Assert.Same(host.App.Core.ZSController.HostApplication.MixerboardInterface, host.Main.GetBaseDock<ValraVo.ApplicationInterface.IMixerboardInterface>());
                Assert.True(((View)host.App.Core.ZSController.HostApplication.MixerboardInterface).IsVisible);
            }
        }

        /// <summary>
        /// Each row gives a slash-separated menu path, the title of the page it must push, and the
        /// type name of a view expected as that page's content or among the content's logical
        /// children.
        /// </summary>
        [Theory]
        [InlineData("File/New album...", "Save new album", "SaveFileDialog")]
        [InlineData("File/Save", "Save album", "SaveFileDialog")]
        [InlineData("File/Open/Open from device...", "Open album", "OpenFileDialog")]
        [InlineData("Tools/Settings...", "AudioSettings", "ZSettings")]
        public void MenuEntryOpensItsWindow(string entry, string title, string window)
        {
            using (var host = new MobileHost())
            {
                OpenMenuEntry(host, entry);

                Assert.Equal(title, host.Top.Title);
                var content = ((ContentPage)host.Top).Content;
                // Only the content and its direct logical children are searched, so the expected
                // window type must sit at one of those two levels.
                Assert.Contains(window, new Element[] { content }.Concat(((IElementController)content).LogicalChildren).Select(v => v.GetType().Name));
            }
        }

        [Fact]
        public void DemoWelcomeAppearsAfterStart()
        {
            using (var host = new MobileHost())
            {
                // The welcome alert comes some time after start, so the host is pumped until it
                // has captured one. Then its title, cancel, extra button and destruction texts are
                // compared.
                host.Pump(() => host.Welcome != null);

                Assert.StartsWith("Welcome to the trial of PrireNex!", host.Welcome.Title);
                Assert.Equal("Not now", host.Welcome.Cancel);
                Assert.Equal(new[] { "Send feedbacks" }, host.Welcome.Buttons);
                Assert.Equal("Buy now", host.Welcome.Destruction);
            }
        }

        [Fact]
        public void BackOnTheMainPageAsksToExitAndConfirmRequestsTheExit()
        {
            using (var host = new MobileHost())
            {
                host.Pump(() => host.Welcome != null); // its timer would fire into the released app
                // The exit prompt travels as an alert through MessagingCenter, and this subscriber
                // captures its arguments. The finally block unsubscribes so that later tests do
                // not get this handler.
                AlertArguments prompt = null;
                MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, alert) => prompt = alert);
                try
                {
                    host.BackPressedInMainPage();

                    Assert.Equal("Are you sure you want to exit PrireNex?", Assert.IsType<AlertArguments>(prompt).Message);
                    Assert.Equal(new[] { "Confirm", "Cancel" }, new[] { prompt.Accept, prompt.Cancel });
                    // Answering true is the Confirm choice. The exit request is only seen later,
                    // hence the pump.
                    prompt.SetResult(true);
                    host.Pump(() => host.ExitRequested);
                }
                finally
                {
                    MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
                }
            }
        }

        [Fact]
        public void RecordOpensStartRecordWithTheArmedChannelAndItsButtonArmsRecording()
        {
            using (var host = new MobileHost())
            {
                // The master channel must be recordable for Record to offer it. The record window
                // then replaces the main page on top.
                host.App.Core.SoundEngine.Mixerboard.MasterMixerChannel.IsRecordable = true;
                host.App.Core.ZSController.Record();
                host.Pump(() => host.Top != host.Main);

                Assert.Equal("Start record", host.Top.Title);
                // Descendants includes the views of table cells, so the master channel's name
                // label inside a list row is found. The button is found through a "Start record"
                // label whose parent is a ZButton, which skips any other label with that text.
                var window = Descendants(host.Top).ToList();
                Assert.Contains(window.OfType<Label>(), l => l.Text == host.App.Core.SoundEngine.Mixerboard.MasterMixerChannel.Name);
                ((ZButton)window.OfType<Label>().Single(l => l.Text == "Start record" && l.Parent is ZButton).Parent).RaiseClicked();
                Assert.True(host.App.Core.ZSController.IsRecording);
            }
        }

        [Fact]
        public void SaveOnOneDriveWritesTheAlbumToTheDrive()
        {
            using (var host = new MobileHost())
            {
                // Points the drive at a folder under the host's root, so the save writes to local
                // disk.
                OneDrive.ODConnection.LocalFolder = Path.Combine(host.Root, "onedrive");
                OpenMenuEntry(host, "File/Save as/Save on OneDrive...");

                var window = Descendants(host.Top).ToList();
                // The first Entry on the save window is the name box. The waited-for paths show
                // the album saved as Cloudy.zssln in approot, beside a Cloudy folder holding its
                // song.
                window.OfType<Entry>().First().Text = "Cloudy";
                ((ZButton)window.OfType<Label>().First(l => l.Text == "Save file").Parent).RaiseClicked();
                host.Pump(() => File.Exists(Path.Combine(host.Root, "onedrive", "approot", "Cloudy", "StartupAlbum.zssong")));

                Assert.True(File.Exists(Path.Combine(host.Root, "onedrive", "approot", "Cloudy.zssln")));
            }
        }

        /// <summary>A drive where the album's folder can't be made (a file holds its name): the save ends and the user is told.</summary>
        [Fact]
        public void SaveOnOneDriveThatCannotBeWrittenTellsTheUser()
        {
            using (var host = new MobileHost())
            {
                // An empty plain file named Cloudy in approot takes the name the album's folder
                // needs, so making that folder fails.
                OneDrive.ODConnection.LocalFolder = Path.Combine(host.Root, "onedrive");
                Directory.CreateDirectory(Path.Combine(host.Root, "onedrive", "approot"));
                File.WriteAllText(Path.Combine(host.Root, "onedrive", "approot", "Cloudy"), "");
                OpenMenuEntry(host, "File/Save as/Save on OneDrive...");
                var alerts = new List<string>();
                // Alerts may be sent from another thread, so the list is locked both when adding
                // to it and when the pump checks its count.
                MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, alert) => { lock (alerts) alerts.Add(alert.Message); });
                try
                {
                    var window = Descendants(host.Top).ToList();
                    window.OfType<Entry>().First().Text = "Cloudy";
                    ((ZButton)window.OfType<Label>().First(l => l.Text == "Save file").Parent).RaiseClicked();
                    host.Pump(() => { lock (alerts) return alerts.Count > 0; });

                    Assert.StartsWith("Failed to save", alerts[0]);
                }
                finally
                {
                    MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
                }
            }
        }

        [Fact]
        public void AlbumWithAnAudioFileOpensWithTheMainPageEnabled()
        {
            using (var host = new MobileHost())
            {
                var core = host.App.Core;
                // The startup album must be fully ready before a file is copied into it; see
                // WaitForTheStartupAlbum.
                WaitForTheStartupAlbum(host);
                string wav = Path.Combine(host.Root, "kick.wav");
                // The content is three arbitrary bytes; afterwards only the item's file name is
                // checked.
                File.WriteAllBytes(wav, new byte[] { 1, 2, 3 });
                core.ZSController.CopyFileItemToAlbum(wav);
                // The album is saved under the native Albums document folder and then reopened.
                // The open is over once OnSongLoaded has fired and the main page is enabled again.
                // After that the album's paths name the song and the audio file without
                // extensions.
                string path = host.GetNativeDocumentPath("Albums") + "/Sampled.zssln";
                core.SaveAlbum(core.CurrentAlbum, path);

                bool loaded = false;
                core.ZSController.OnSongLoaded += () => loaded = true;
                core.ZSController.OpenAlbum(path);
                host.Pump(() => loaded && host.Main.IsEnabled);
                Assert.Equal(new[] { "StartupAlbum", "kick" }, core.CurrentAlbum.Paths.Select(p => p.Filename));
            }
        }

        [Fact]
        public void SaveOnOneDriveOfTwoSongsAndAnAudioFileSavesItLocallyAgain()
        {
            using (var host = new MobileHost())
            {
                WaitForTheStartupAlbum(host);
                var album = host.App.Core.CurrentAlbum;
                // The album's local file path is kept. After the drive save the album must point
                // back at it, and the pump waits for that together with the drive's album file.
                string local = album.FromAlbumFilePath;
                // A second song and a copied audio file make the drive save carry two songs and a
                // file.
                host.App.Core.ZSController.SaveAddSong("Second");
                File.WriteAllBytes(Path.Combine(host.Root, "kick.wav"), new byte[] { 1, 2, 3 });
                host.App.Core.ZSController.CopyFileItemToAlbum(Path.Combine(host.Root, "kick.wav"));
                OneDrive.ODConnection.LocalFolder = Path.Combine(host.Root, "onedrive");
                OpenMenuEntry(host, "File/Save as/Save on OneDrive...");

                var window = Descendants(host.Top).ToList();
                window.OfType<Entry>().First().Text = "Cloudy";
                ((ZButton)window.OfType<Label>().First(l => l.Text == "Save file").Parent).RaiseClicked();
                string drive = Path.Combine(host.Root, "onedrive", "approot");
                host.Pump(() => File.Exists(Path.Combine(drive, "Cloudy.zssln")) && album.FromAlbumFilePath == local);

                Assert.True(File.Exists(Path.Combine(drive, "Cloudy", "StartupAlbum.zssong")));
                Assert.True(File.Exists(Path.Combine(drive, "Cloudy", "kick.wav")));
                // The audio file must also be in the local album folder, which is named after the
                // local album file with its extension removed.
                Assert.True(File.Exists(Path.ChangeExtension(local, null) + "/kick.wav"));
            }
        }

        /// <summary>
        /// A Reverb, which has no editor of its own, on a mixer channel: its row's Edit opens the
        /// DSP page, whose Undo has nothing to undo; back, then the row's remove deletes it.
        /// </summary>
        [Fact]
        public void EffectWithoutAnEditorIsOpenedWithEditAndThenRemoved()
        {
            using (var host = new MobileHost())
            {
                WaitForTheStartupAlbum(host);
                var core = host.App.Core;
                var channel = core.SoundEngine.Mixerboard.MasterMixerChannel;
                // Reverb is looked up by name among the available effects and instanced. The
                // channel window is shown first so that adding the effect puts a
                // ZMixerChannelEffect row on that page.
                var reverb = core.SoundEngine.DspPluginManager.CreateDspInstance(core.SoundEngine.DspPluginManager.AvailableDspEffects.Single(i => i.Name == "Reverb"));
                core.ZSController.ShowEditMixerChannelWindow(channel);
                core.ZSController.AddEffect(channel, reverb);
                Element row = null;
                // The last such row on the top page is kept for its Edit and remove buttons, used
                // later.
                host.Pump(() => (row = Descendants(host.Top).LastOrDefault(e => e.GetType().Name == "ZMixerChannelEffect")) != null);
                var channelPage = host.Top;
                // The row's first ZButton is Edit. It pushes a page titled after the effect, which
                // the pump waits for by watching the top page change.
                Descendants(row).OfType<ZButton>().First().RaiseClicked();
                host.Pump(() => host.Top != channelPage);
                Assert.Equal("Reverb", host.Top.Title);
                // Child 1 of the ZS3HostWindow grid is the stack of DSP page buttons, and index 3
                // is the one tapped as Undo. With nothing changed, that tap must not throw.
                var dspButtons = (StackLayout)((Grid)Descendants(host.Top).Single(e => e.GetType().Name == "ZS3HostWindow")).Children[1];
                ((ZButton)dspButtons.Children[3]).RaiseClicked();
                host.OnBackPressed();
                // Removing asks for confirmation through an alert, and this subscriber answers
                // true at once. The row's last ZButton is the remove button.
                MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, alert) => alert.SetResult(true));
                try
                {
                    Descendants(row).OfType<ZButton>().Last().RaiseClicked();
                    host.Pump(() => !channel.Effects.Contains(reverb));
                }
                finally
                {
                    MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
                }
                // Besides leaving the channel's effect list, the instance itself must be flagged
                // deleted.
                Assert.True(reverb.IsDeleted);
            }
        }

        /// <summary>The host's start returns once the startup album is read; its explorer entries come with the tick after the core is ready.</summary>
        static void WaitForTheStartupAlbum(MobileHost host)
        {
            // The first pump waits until the core reports Ready. The second, whose condition is
            // already true, covers the following tick, on which the explorer entries arrive.
            host.Pump(() => host.App.Core.LoadingState == RaltaTo.Core.LoadingState.Ready);
            host.Pump(() => true);
        }

        /// <summary>Opens the hamburger menu with its button and taps down the entry's path.</summary>
        static void OpenMenuEntry(MobileHost host, string entry)
        {
            // The top bar is child 0 of the main page's content grid. Its first ZButton opens the
            // hamburger menu, which then sits in that same grid.
            var bar = (Grid)((Grid)host.Main.Content).Children[0];
            bar.Children.OfType<ZButton>().First().RaiseClicked();
            var menu = ((Grid)host.Main.Content).Children.OfType<HamburgerMenu>().Single();
            // Each path part is tapped in turn. Submenu buttons show up only later, so each wait
            // looks for a visible MenuButton whose title matches once trailing spaces and '>' are
            // trimmed; a title like "Save as >" matches "Save as".
            foreach (string part in entry.Split('/'))
            {
                MenuButton button = null;
                host.Pump(() => (button = menu.MenuChildren.OfType<MenuButton>().FirstOrDefault(b => b.IsVisible && b.Title.TrimEnd(' ', '>') == part)) != null);
                ((ZButton)button.Content).RaiseClicked();
            }
            // The last tap must push a page over the main page.
            host.Pump(() => host.Top != host.Main);
        }

        /// <summary>The page's elements; a list box's rows are the views of its table's cells.</summary>
        static IEnumerable<Element> Descendants(Element element) =>
            new[] { element }.Concat((element is TableView table ? table.Root.SelectMany(s => s).OfType<ViewCell>().Select(c => (Element)c.View) : ((IElementController)element).LogicalChildren).SelectMany(Descendants));

        /// <summary>
        /// The dock buttons are the ZButtons in the StackLayout inside the top bar's single
        /// ScrollView, in their order on screen.
        /// </summary>
        static ZButton[] DockButtons(Page main)
        {
            var bar = (Grid)((Grid)((ContentPage)main).Content).Children[0];
            return ((StackLayout)bar.Children.OfType<ScrollView>().Single().Content).Children.OfType<ZButton>().ToArray();
        }
    }
}
