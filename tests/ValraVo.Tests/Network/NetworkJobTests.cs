/*
 * Runs collaboration sessions between two SessionPeer programs, with the guest in its own load
 * context. It also covers store, feedback, chat idle and web client cases against a CoreRig and a
 * local WebServicesServer. In the session tests, edits are made on one side, and Until fires both
 * peers' GUI timers in turn until their Song texts match or contain an expected line. The static
 * web page address and web client factory are saved at construction and restored in Dispose,
 * because the store and feedback tests repoint them.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using ValraVo.Network;
using ValraVo.Network.Messages;
using ValraVo.Storage.FileSystemStorage.BuiltInPlugins;
using ValraVo.Tests.Core;
using WebServices;
using Xunit;

namespace ValraVo.Tests.Network
{
    /// <summary>
    /// Being in the SoundEngine collection keeps these tests from running in parallel with the
    /// others in it.
    /// </summary>
    [Collection("SoundEngine")]
    public class NetworkJobTests : IDisposable
    {
        SessionPeer host;
        /// <summary>
        /// The guest's type comes from another load context's copy of the assembly, so it cannot be
        /// typed as this context's SessionPeer and is used through dynamic.
        /// </summary>
        dynamic guest;
        readonly string webPage = PrireNexAccountManager.WebPage;
        readonly Func<IWebClient> createWebClient = WebClientRegistration.CreateWebClient;

        public void Dispose()
        {
            PrireNexAccountManager.WebPage = webPage;
            WebClientRegistration.CreateWebClient = createWebClient;
        }

        /// <summary>Pumps both programs' GUI timers until done, or fails after 20 s.</summary>
        void Until(Func<bool> done)
        {
            // The deadline is fixed before the loop. On timeout, both songs go into the exception
            // message so their difference can be seen.
            DateTime until = DateTime.UtcNow.AddSeconds(20);
            while (!done())
            {
                if (DateTime.UtcNow > until) throw new TimeoutException("host:\n" + host.Song + "\nguest:\n" + guest.Song);
                host.Pump();
                guest.Pump();
                // The short sleep lets other threads run between pump rounds.
                Thread.Sleep(5);
            }
        }

        [Fact]
        public void JoinedSessionGetsTheSongAndEditsGoBothWays()
        {
            using (host = new SessionPeer())
            {
                guest = SessionPeer.CreateInOwnContext();
                try
                {
                    // The port was free when probed. The host listens on it and the guest connects
                    // over loopback.
                    int port = Loopback.FreePort();
                    host.AddTrack("Lead");
                    host.AddPattern("Verse");
                    host.AddNote(60, 0);
                    host.Host(port);
                    guest.Join(port);
                    // Song lists IDs as well as names, so equal texts mean the guest holds the
                    // same objects with the same IDs.
                    Until(() => guest.Song == host.Song);

                    host.AddPattern("Chorus");
                    host.AddNote(64, 480);
                    Until(() => guest.Song == host.Song);
                    guest.AddTrack("Bass");
                    guest.AddMasterEffect("FreeEqualizer");
                    Until(() => host.Song == guest.Song);
                    host.SetMasterVolume(0.5);
                    host.RenameMasterChannel("Main");
                    host.SetMasterEffectParameter(1, 0.25);
                    Until(() => guest.Song == host.Song);

                    // A moved track or pattern keeps the session going (the message holds no index).
                    host.MoveFirstTrackAndPatternDown();
                    host.AddNote(67, 960);
                    Until(() => ((string)guest.Song).Contains(" key 67 at 960"));

                    Assert.Contains(" key 64 at 480", (string)guest.Song);
                    Assert.Contains(" Bass" + Environment.NewLine, host.Song);
                    Assert.Contains(" Main volume 0.5", (string)guest.Song);
                    // In an effect line the raw parameter values follow the name, so this reads as
                    // parameter 0 at 5 and parameter 1 at the 0.25 set above.
                    Assert.Contains(" FreeEqualizer 5 0.25 ", (string)guest.Song);

                    // Plug-ins the host lacks: the track plays on a synthesizer it has, and the
                    // effect is left out.
                    host.Uninstall("Nodesizer");
                    host.Uninstall("Distortion");
                    guest.AddTrack("Pad", "Nodesizer");
                    guest.AddMasterEffect("Distortion");
                    guest.SetMasterVolume(0.75);
                    // The guest's volume change comes after its track and effect, and it is the
                    // marker waited for before checking the host.
                    Until(() => host.Song.Contains(" Main volume 0.75"));
                    Assert.Contains(" Pad" + Environment.NewLine, host.Song);
                    Assert.DoesNotContain("Distortion", host.Song);
                }
                finally
                {
                    // The guest is not covered by the using block, so it is disposed here.
                    guest.Dispose();
                }
            }
        }

        /// <summary>
        /// References of fixed length (a resized one, as saved and loaded) duplicated, resized, and
        /// removed and put back by Undo on the host are the same on the guest; a new one stays
        /// as long as its notes.
        /// </summary>
        [Fact]
        public void ReferencesDuplicatedResizedAndPutBackMatchOnThePeer()
        {
            using (host = new SessionPeer())
            {
                guest = SessionPeer.CreateInOwnContext();
                try
                {
                    int port = Loopback.FreePort();
                    host.AddPattern("Verse");
                    host.AddNote(60, 0);
                    // One reference is placed at 0 on row 1, then given a fixed length of 1920.
                    host.AddReference(0, 1);
                    host.FixLastReferenceLength(1920);
                    host.Host(port);
                    guest.Join(port);
                    Until(() => guest.Song == host.Song);

                    host.DuplicateLastReference();
                    host.ResizeLastReference(480);
                    // The duplicate gets ID 1 and starts at 1920, where the first reference ends.
                    // Dragging its right edge by 480 makes it 1920 + 480 = 2400 long. The remove
                    // and undo must bring it back with that ID and length.
                    host.RemoveLastReferenceAndUndo();
                    // The reference placed at 3840 on row 2 gets ID 2 and must still be 480 long
                    // after a note is added at 480.
                    host.AddReference(3840, 2);
                    host.AddNote(62, 480);
                    Until(() => guest.Song == host.Song);
                    Assert.Contains("reference 1 pattern 1 at 1920 length 2400 row 1", (string)guest.Song);
                    Assert.Contains("reference 2 pattern 1 at 3840 length 480 row 2", (string)guest.Song);
                }
                finally
                {
                    guest.Dispose();
                }
            }
        }

        [Fact]
        public void ChatLineReachesTheOtherUser()
        {
            using (host = new SessionPeer())
            {
                guest = SessionPeer.CreateInOwnContext();
                try
                {
                    int port = Loopback.FreePort();
                    host.Host(port);
                    guest.Join(port);
                    // Each side's join line names the other's alias, and both must appear before
                    // any chat is sent.
                    string hostAlias = host.Alias, guestAlias = guest.Alias;
                    Until(() => host.Chat.Contains("joined " + guestAlias) && ((string)guest.Chat).Contains("joined " + hostAlias));

                    guest.Say("hello");
                    // A chat line shows on the other side as the sender's alias, a colon and the
                    // text.
                    Until(() => host.Chat.Contains(guestAlias + ": hello"));
                    host.Say("hi");
                    Until(() => ((string)guest.Chat).Contains(hostAlias + ": hi"));
                }
                finally
                {
                    guest.Dispose();
                }
            }
        }

        [Fact]
        public void UserWhoKeepsSendingIdleIsNotShownWithAConnectionProblem()
        {
            using (var rig = new CoreRig())
            {
                var chat = new ChatView();
                rig.IC.HostApplication.NetworkInterface = chat;
                // The same Idle message is received twice. Between the two, the reported user's
                // update time is set two minutes back, and the second message must leave its
                // ToString as the bare alias.
                var idle = new UserMessage();
                idle.Alias.Value = "guest";
                idle.MessageType.Value = UserMessage.UserMessageType.Idle;
                rig.Core.Network.ChatRoom.OnReceivedChatRoomMessage(idle);
                chat.Idle.TimeSinceUpdated = DateTime.Now.AddMinutes(-2);

                rig.Core.Network.ChatRoom.OnReceivedChatRoomMessage(idle);
                Assert.Equal("guest", chat.Idle.ToString());
            }
        }

        static string StoreData()
        {
            // A GUID-named temp folder keeps runs apart; callers delete it at the end.
            string data = Path.Combine(Path.GetTempPath(), "store-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(data, "Store"));
            Directory.CreateDirectory(Path.Combine(data, "Products"));
            // Two free products are written in the server's text format, and only the drum kit
            // gets a zip, holding one kick.wav entry.
            File.WriteAllText(Path.Combine(data, "Store", "1.txt"), "[Product]\r\n{\r\n\tId = 1;\r\n\tName = Drum kit;\r\n\tDescription = Acoustic drums;\r\n\tPrice = 0;\r\n\tDownloadZip = Products/DrumKit.zip;\r\n\t[Files]\r\n\t{\r\n\t}\r\n}\r\n");
            File.WriteAllText(Path.Combine(data, "Store", "2.txt"), "[Product]\r\n{\r\n\tId = 2;\r\n\tName = Piano;\r\n\tDescription = Grand piano;\r\n\tPrice = 0;\r\n\tDownloadZip = Products/Piano.zip;\r\n\t[Files]\r\n\t{\r\n\t}\r\n}\r\n");
            using (ZipArchive zip = ZipFile.Open(Path.Combine(data, "Products", "DrumKit.zip"), ZipArchiveMode.Create))
            using (var entry = new StreamWriter(zip.CreateEntry("kick.wav").Open()))
                entry.Write("RIFF");
            return data;
        }

        [Fact]
        public void StoreSearchShowsTheServersProductsAndADownloadLandsInTheLibrary()
        {
            string data = StoreData();
            var window = new StoreWindow();
            using (var server = new WebServicesServer(data))
            using (var rig = new CoreRig(window))
            {
                // The account manager's web page points at the local server, and downloads go
                // through TestWebClient; Dispose restores both.
                PrireNexAccountManager.WebPage = server.BaseAddress;
                WebClientRegistration.CreateWebClient = () => new TestWebClient();

                rig.IC.ShowStoreBrowser();
                rig.IC.SearchOnStore("drum");
                // A reported loading state of -1 is taken as the end of a search, and "drum" must
                // find only the drum kit.
                rig.Pump(() => window.Loading.Contains(-1));
                Assert.Equal(new[] { "Drum kit" }, window.Products.Select(p => p.Name));

                rig.IC.DownloadStoreProduct(window.Products[0]);
                // The download is expected in a folder named after the zip, DrumKit, under
                // DownloadsFromStore/Samples, holding the zip's entry.
                string library = rig.GetNativeDocumentPath("DownloadsFromStore/Samples/") + "DrumKit/";
                rig.Pump(() => rig.Core.Library.PathExist(library));
                Assert.True(File.Exists(library + "kick.wav"));

                // A download that names no file lands under "Unknown"; a search the server can't
                // answer ends its loading too.
                WebClientRegistration.CreateWebClient = () => new TestWebClient { WithoutFileName = true };
                rig.IC.DownloadStoreProduct(window.Products[0]);
                string unnamed = rig.GetNativeDocumentPath("DownloadsFromStore/Samples/") + "Unknown/";
                rig.Pump(() => rig.Core.Library.PathExist(unnamed));
                // Adding "gone/" gives a search address the server does not answer. A second -1
                // shows that failed search still ended its loading.
                PrireNexAccountManager.WebPage = server.BaseAddress + "gone/";
                rig.IC.SearchOnStore("drum");
                rig.Pump(() => window.Loading.Count(state => state == -1) == 2);
            }
            // The data folder is deleted only after the server and rig are disposed.
            Directory.Delete(data, true);
        }

        /// <summary>The mobile program's web client on a request no server answers: no answer, and the app runs on.</summary>
        [Fact]
        public void MobileWebClientsFailedRequestEndsQuietly()
        {
            // A thread manager is set on SharpDepend's Manager before the client is made.
            global::SharpDepend.Manager.ThreadManager = new global::SharpDepend.Classes.Threading.ThreadManager();
            var client = new RaltaTo.Shared.OriginalWebClient();
            bool answered = false;
            client.OpenReadCompleted += (sender, e) => answered = true;
            // The probed port was released, so nothing listens on it. After one second the
            // completion handler must still not have run.
            client.OpenReadAsync(new Uri("http://127.0.0.1:" + Loopback.FreePort() + "/"));
            Thread.Sleep(1000);
            Assert.False(answered);
        }

        [Fact]
        public void FeedbackIsPostedAndTheServerHoldsIt()
        {
            string data = StoreData();
            using (var server = new WebServicesServer(data))
            using (var rig = new CoreRig())
            {
                PrireNexAccountManager.WebPage = server.BaseAddress;
                // Feedback goes out through the web browser interface, so TestBrowser posts it as
                // a form to the local server.
                rig.IC.HostApplication.Webbrowser = new TestBrowser();

                rig.IC.SendFeedback(new FeedbackData { Header = "Save", Message = "Saving & closing works", Contact = true, ContactEmail = "me@host.test" });

                // The server must keep one file under Posted/Feedback with a Key=value line per
                // field. Contact true is written as 1, and the message's ampersand comes back as
                // sent.
                string[] posted = Directory.GetFiles(Path.Combine(data, "Posted", "Feedback"));
                Assert.Equal(new[] { "Header=Save", "Message=Saving & closing works", "Contact=1", "ContactEmail=me@host.test" }, File.ReadAllLines(Assert.Single(posted)));
            }
            Directory.Delete(data, true);
        }
    }
}
