using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Loader;
using System.Text;
using SharpDepend;
using SharpDepend.Classes.Security;
using SharpDepend.Classes.Sockets;
using SoundEngine3.AudioContent;
using SoundEngine3.DspPlugins;
using SoundEngine3.SequenceContent;
using ValraVo.ApplicationInterface;
using ValraVo.DspHost;
using ValraVo.Network;
using ValraVo.Network.Chat;
using ValraVo.Network.WebServices;
using ValraVo.Storage.FileSystemStorage.BuiltInPlugins;
using ValraVo.Tests.Core;
using ValraVo.WindowsManager;
using ValraVo.WindowsManager.Windows;

namespace ValraVo.Tests.Network
{
    /// <summary>
    /// One program of a collaboration session (the core on the test host, with the platform's
    /// socket services and the network settings pointed at loopback), driven as its windows drive it.
    /// Public, with plain values only, so that a peer in another load context is driven the same way.
    /// </summary>
    public sealed class SessionPeer : IDisposable
    {
        readonly CoreRig mRig;
        readonly ChatView mChat = new ChatView();

        public SessionPeer()
        {
            Manager.SocketClientManager = new ClientManager();
            Manager.SocketServerManager = new ServerManager();
            Manager.AESSecurityManager = new AESManager();
            Manager.SocketMulticastManager = new MulticastManager();
            Definitions.MulticastGroup = "127.0.0.1";
            Definitions.ServerListenIp = "127.0.0.1";
            mRig = new CoreRig();
            mRig.IC.HostApplication.NetworkInterface = mChat;
        }

        public string Alias => mRig.Core.Network.MyAlias;
        public string Chat { get { lock (mChat.Lines) return string.Join("\n", mChat.Lines); } }

        public void Host(int port) => mRig.Core.Network.StartServer(port);
        public void Join(int port) => mRig.Core.Network.ConnectClient("127.0.0.1", port);
        public void Say(string text) => mRig.Core.Network.ChatRoom.SendText(text);
        public void Pump() => mRig.Timer.Fire();

        /// <summary>The note editor's add: a note in the last pattern on the first track.</summary>
        public void AddNote(byte key, double start)
        {
            var sequencer = mRig.Core.SoundEngine.Sequencer;
            Pattern pattern = sequencer.Patterns[sequencer.Patterns.Count - 1];
            Sequence sequence = pattern.FindSequence(sequencer.Tracks[0]) ?? sequencer.CreateSequence(sequencer.Tracks[0], pattern);
            mRig.IC.AddNote(sequence, start, 240, key, 100);
        }

        public void AddTrack(string name, string synthesizer = "Modulizer") => mRig.IC.CreateTrack(name, synthesizer);

        /// <summary>The program without the plug-in named, as one that never had it installed.</summary>
        public void Uninstall(string dspName)
        {
            var dsps = mRig.Core.SoundEngine.DspPluginManager;
            DspPluginInfo info = dsps.AvailableDspSynthesizers.Concat(dsps.AvailableDspEffects).First(i => i.Name == dspName);
            info.PluginManager.Remove(info);
        }

        /// <summary>The track and pattern lists' down buttons on their first entries.</summary>
        public void MoveFirstTrackAndPatternDown()
        {
            mRig.IC.MoveTrackDown(mRig.Core.SoundEngine.Sequencer.Tracks[0]);
            mRig.IC.MovePatternDown(mRig.Core.SoundEngine.Sequencer.Patterns[0]);
        }
        public void AddPattern(string name) => mRig.IC.CreatePattern(name);

        /// <summary>The track area's placing of the last pattern.</summary>
        public void AddReference(double start, short row)
        {
            var sequencer = mRig.Core.SoundEngine.Sequencer;
            mRig.IC.CreateReference(sequencer.Patterns[sequencer.Patterns.Count - 1], start, 480, row);
        }

        /// <summary>The last placed reference given a fixed length, as a song saved with a resized reference loads it.</summary>
        public void FixLastReferenceLength(double length)
        {
            Reference reference = mRig.Core.SoundEngine.Sequencer.References.OrderBy(r => r.ID).Last();
            reference.AutoJustifyLength = false;
            reference.Length = length;
        }

        /// <summary>The track area's Duplicate on the last placed reference.</summary>
        public void DuplicateLastReference() =>
            mRig.IC.DuplicateReferences(new[] { mRig.Core.SoundEngine.Sequencer.References.OrderBy(r => r.ID).Last() });

        /// <summary>The track area's drag of the last placed reference's right edge by the ticks given.</summary>
        public void ResizeLastReference(double ticks)
        {
            var resize = new ValraVo.Commands.BuiltInCommands.TransformReferenceCommand(mRig, new[] { mRig.Core.SoundEngine.Sequencer.References.OrderBy(r => r.ID).Last() });
            resize.DeltaMoveRight(ticks);
            if (resize.FinishTransform())
                mRig.Core.UndoRedo.AddAndRunCommand(resize);
        }

        /// <summary>The last placed reference removed (Delete key), then Edit, Undo.</summary>
        public void RemoveLastReferenceAndUndo()
        {
            var sequencer = mRig.Core.SoundEngine.Sequencer;
            mRig.IC.RemoveReference(sequencer.References.OrderBy(r => r.ID).Last());
            mRig.Core.UndoRedo.Undo();
        }

        /// <summary>The effect finder's pick (ShowAddEffect's callback) on the master channel.</summary>
        public void AddMasterEffect(string name)
        {
            var dsps = mRig.Core.SoundEngine.DspPluginManager;
            mRig.IC.AddEffect(mRig.Core.SoundEngine.Mixerboard.MasterMixerChannel, dsps.CreateDspInstance(dsps.FindDspInfo(name, DspType.Effect)));
        }

        /// <summary>The mixer strip's volume fader on the master channel.</summary>
        public void SetMasterVolume(double volume)
        {
            MixerChannel master = mRig.Core.SoundEngine.Mixerboard.MasterMixerChannel;
            master.ChangedByUser = true;
            master.Volyme = volume;
            master.ChangedByUser = false;
        }

        /// <summary>The mixer channel edit window's name box on the master channel.</summary>
        public void RenameMasterChannel(string newName) =>
            mRig.IC.ChangeMixerChannelName(mRig.Core.SoundEngine.Mixerboard.MasterMixerChannel, newName);

        /// <summary>The parameter finder's slider (RaltaTo ParameterListboxItem) on the master channel's last effect.</summary>
        public void SetMasterEffectParameter(int index, double value)
        {
            BaseDspPluginInstance effect = mRig.Core.SoundEngine.Mixerboard.MasterMixerChannel.Effects.Last();
            var editor = (UndoRedoDspPluginInstance)effect.UIAdapter;
            editor.MouseDown();
            effect.ChangedByUser = true;
            effect.Parameters[index].RawValue = value;
            effect.ChangedByUser = false;
            editor.MouseUp();
        }

        /// <summary>The song as its IDs, names, notes, mixer volumes and effect parameters, one line each.</summary>
        public string Song
        {
            get
            {
                var song = new StringBuilder();
                var sequencer = mRig.Core.SoundEngine.Sequencer;
                foreach (Track track in sequencer.Tracks)
                    song.AppendLine("track " + track.ID + " " + track.Name);
                foreach (Pattern pattern in sequencer.Patterns)
                {
                    song.AppendLine("pattern " + pattern.ID + " " + pattern.Name);
                    foreach (Sequence sequence in pattern.Sequences)
                        foreach (Note note in sequence.Notes)
                            song.AppendLine(" note " + note.ID + " track " + sequence.ReferencedToTrack.ID + " key " + note.NoteKey + " at " + note.Start);
                }
                foreach (Reference reference in sequencer.References.OrderBy(r => r.ID))
                    song.AppendLine("reference " + reference.ID + " pattern " + reference.ReferencedToPattern.ID + " at " + reference.Start + " length " + reference.Length + " row " + reference.TrackStationIndex);
                MixerBoard mixer = mRig.Core.SoundEngine.Mixerboard;
                foreach (MixerChannel channel in new[] { mixer.MasterMixerChannel }.Concat(mixer.MixerChannels))
                {
                    song.AppendLine("channel " + channel.ID + " " + channel.Name + " volume " + channel.Volyme);
                    foreach (var effect in channel.Effects)
                        song.AppendLine(" effect " + effect.ID + " " + effect.Name + " " + string.Join(" ", effect.Parameters.Select(p => p.RawValue)));
                }
                return song.ToString();
            }
        }

        public void Dispose() => mRig.Dispose();

        /// <summary>
        /// A SessionPeer in a load context of its own: the sound engine is one per process (a
        /// static singleton), so the other side of a session runs on its own copies of the
        /// program's assemblies (and statics) in this process.
        /// </summary>
        public static dynamic CreateInOwnContext()
        {
            Assembly tests = new PeerContext().LoadFromAssemblyName(typeof(SessionPeer).Assembly.GetName());
            return Activator.CreateInstance(tests.GetType(typeof(SessionPeer).FullName));
        }

        sealed class PeerContext : AssemblyLoadContext
        {
            static readonly string sFolder = Path.GetDirectoryName(typeof(PeerContext).Assembly.Location);

            public PeerContext() : base("session peer") { }

            protected override Assembly Load(AssemblyName name)
            {
                string path = Path.Combine(sFolder, name.Name + ".dll");
                bool shared = name.Name.StartsWith("System") || name.Name.StartsWith("Microsoft") || name.Name.StartsWith("xunit");
                return shared || !File.Exists(path) ? null : LoadFromAssemblyPath(path);
            }
        }
    }

    /// <summary>The chat room page: keeps the lines shown and the user last reported idle.</summary>
    sealed class ChatView : INetworkingInterface
    {
        public readonly List<string> Lines = new List<string>();
        public NetworkUser Idle;

        public string Name => "ChatRoom";
        public string Image => "";
        public void Initialize(IValraVoApplication application) { }
        public void OnFocus() { }
        public void OnUnfocus() { }
        public void OnConnectedUser(NetworkUser user) { lock (Lines) Lines.Add("joined " + user.Alias); }
        public void OnDisconnectedUser(NetworkUser user) { lock (Lines) Lines.Add("left " + user.Alias); }
        public void OnIdleUser(NetworkUser user) => Idle = user;
        public void OnMessageReceived(NetworkUser user, string message) { lock (Lines) Lines.Add(message); }
    }

    /// <summary>The platform's web client (as RaltaTo and OblaTo OriginalWebClient): a GET read whole on a thread.</summary>
    sealed class TestWebClient : IWebClient
    {
        static readonly HttpClient sHttp = new HttpClient();

        /// <summary>Drops the Content-Disposition header, as a server that names no file.</summary>
        public bool WithoutFileName;

        public event DownloadProgressChangedEventHandler DownloadProgressChanged;
        public event OpenReadCompletedEventHandler OpenReadCompleted;

        public void OpenReadAsync(Uri address)
        {
            System.Threading.Tasks.Task.Run(() =>
            {
                HttpResponseMessage response = sHttp.GetAsync(address).Result;
                byte[] body = response.Content.ReadAsByteArrayAsync().Result;
                OpenReadCompleted?.Invoke(this, new OpenReadCompletedEventArgs
                {
                    ContentType = response.Content.Headers.ContentType?.ToString(),
                    Stream = new MemoryStream(body, false),
                    ContentHeaders = response.Content.Headers.Where(h => !WithoutFileName || h.Key != "Content-Disposition").ToDictionary(h => h.Key, h => string.Join(",", h.Value)),
                });
            });
        }
    }

    /// <summary>The web browser page: a redirect loads the page, a post submits the fields as a form.</summary>
    sealed class TestBrowser : IWebbrowserInterface
    {
        static readonly HttpClient sHttp = new HttpClient();

        public string Name => "Webbrowser";
        public string Image => "";
        public event EventHandler<WebUriChanged> OnWebUriChanged;
        public void Initialize(IValraVoApplication application) { }
        public void OnFocus() { }
        public void OnUnfocus() { }

        public void Redirect(string url) => Navigated(sHttp.GetAsync(url).Result);

        public void Post(string url, params PostParameter[] parameters) =>
            Navigated(sHttp.PostAsync(url, new FormUrlEncodedContent(parameters.Select(p => new KeyValuePair<string, string>(p.Key, p.Value ?? "")))).Result);

        void Navigated(HttpResponseMessage response)
        {
            response.EnsureSuccessStatusCode();
            OnWebUriChanged?.Invoke(this, new WebUriChanged { Uri = response.RequestMessage.RequestUri.ToString() });
        }
    }

    /// <summary>The store window with its host window: keeps the products shown and the progress reported.</summary>
    sealed class StoreWindow : IWindowStoreBrowser, IWindowBase
    {
        public readonly List<StoreProduct> Products = new List<StoreProduct>();
        public readonly List<double> Loading = new List<double>();

        public string Title { get; set; } = "Store";
        public IWindowContent Window => this;
        public bool IsOpen { get; private set; }
        public event Action OnClosing;
        public void Show(object parameter) { IsOpen = true; OnShown(parameter); }
        public void Close() { IsOpen = false; OnClosing?.Invoke(); }

        public void Initialize(IValraVoApplication application, IWindowBase window) { }
        public void OnShown(object parameter) { }
        public void OnProductAdded(StoreProduct product) => Products.Add(product);
        public void OnClearProducts() => Products.Clear();
        public void OnSelectProduct(StoreProduct product) { }
        public void OnProductUpdated(StoreProduct product) { }
        public void OnDownloadingState(double percent) { }
        public void OnLoadingStoreState(double percent) => Loading.Add(percent);
    }

    static class Loopback
    {
        public static int FreePort()
        {
            var probe = new TcpListener(System.Net.IPAddress.Loopback, 0);
            probe.Start();
            int port = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }
    }
}
