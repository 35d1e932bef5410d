/*
 * Keeps a song in step between this app and a remote peer, with the app either joining a remote
 * PrireNex as a client or hosting a server that others join. Local edits are packed by the public
 * Update... methods into one reusable message per kind and passed to SendMessage, which uses the
 * connected client or else the server. Packets that either socket receives are queued under a lock
 * and applied only on the GUI update. There each message is dispatched by type to a Remote...
 * handler that changes the song through the controller and sequencer, and mInUse makes every
 * Update... method send nothing while this runs. A joining client goes through a startup
 * handshake: the server registers the user, sends the whole song as text and replies, and the
 * client then asks for the users already present.
 */
using DataStreamer;
using DataStreamer.Delegates;
using DataStreamer.Types;
using SharpDepend;
using static SharpDepend.Manager;
using SoundEngine3.AudioContent;
using SoundEngine3.DspPlugins;
using SoundEngine3.DspPlugins.Meta;
using SoundEngine3.Internal;
using SoundEngine3.SequenceContent;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RaltaTo.Core.Album;
using RaltaTo.Core.Album.ProjectFormats;
using RaltaTo.Core.Utils;
using ValraVo.DspPlugins;
using ValraVo.Network.Messages;

namespace ValraVo.Network
{
    /// <summary>
    /// Manager a connection to a remote PrireNex.
    /// </summary>
    public class NetworkManager : IInternalEngineClass,IDisposable
    {
        #region Fields

        /// <summary>
        /// Server socket used when this app hosts; SendMessage falls back to it whenever the client
        /// is not connected.
        /// </summary>
        private PrireNexServer mNetworkServer;
        /// <summary>
        /// Client socket used to join a remote host and to search the local network; SendMessage
        /// prefers it while it is connected.
        /// </summary>
        private PrireNexClient mNetworkClient;
        private IValraVoApplication mApplication;

        /// <summary>
        /// Socket_OnReceivedPacket fills this from socket callbacks and the GUI update drains it;
        /// both sides lock on the queue itself around Enqueue and Dequeue.
        /// </summary>
        private Queue<PrireNexMessageBase> mIncommingMessages;
        /// <summary>
        /// True only while mApplication_OnGUIUpdate applies received messages, and each Update...
        /// method sends nothing while it is set. It is volatile, so a read on another thread sees
        /// the latest write.
        /// </summary>
        private volatile bool mInUse;

        /// <summary>
        /// Guards SearchLocalServers so the client search starts at most once; nothing in this
        /// class sets it back to false.
        /// </summary>
        private bool mSearchingLocalServers;
        /// <summary>
        /// Target address kept between ConnectClient and its dialog callback, which reads it only
        /// after the user answers Yes.
        /// </summary>
        private string mConnectClientIP;
        private int mConnectClientPort;

        /// <summary>
        /// One message instance per kind, created in Initialize and reused for every send of that
        /// kind; each Update... call overwrites the fields it sets before sending.
        /// </summary>
        private ReferenceMessage mReferenceMessage;
        private PatternMessage mPatternMessage;
        private TrackMessage mTrackMessage;
        private NoteMessage mNoteMessage;
        private SongFormatMessage mAlbumFormatMessage;
        private ParameterMessage mParameterMessage;
        private MixerChannelMessage mMixerChannelMessage;
        private EffectMessage mEffectMessage;
        //
        private Dictionary<string, UserMessage> mJoinedUsers;
        #endregion

        #region Properties

        /// <summary>
        /// Gets the alias of this engine user.
        /// </summary>
        public string MyAlias { get; private set; }

        /// <summary>
        /// Gets a chat manager.
        /// </summary>
        public ChatManager ChatRoom { get; private set; }

        /// <summary>
        /// Gets the local available servers.
        /// </summary>
        public IEnumerable<PrireNexClient.ServerInfo> AvailableLocalServers
        {
            get
            {
                // Reads through the client socket, so this throws a NullReferenceException if used
                // before Initialize has created it.
                return mNetworkClient.AvailableLocalServers;
            }
        }
        #endregion

        #region Events

        /// <summary>
        /// A local server has been detected.
        /// </summary>
        public event Action OnDetectedLocalServer;
        #endregion

        #region Constructors

        /// <summary>
        /// Initialize a new instance of this class.
        /// </summary>
        public NetworkManager()
        {
            // 128 is only the initial capacity; a Queue grows past it, so a burst of packets is
            // not limited to that count.
            mIncommingMessages = new Queue<PrireNexMessageBase>(128);
            // Joined users keyed by alias: filled by ClientStartup requests and emptied by
            // DisconnectMe notifications and ClientHasDisconnect.
            mJoinedUsers = new Dictionary<string, UserMessage>();
            // The alias exists from construction, before Initialize or any connection, and is what
            // the ClientStartup handling announces as this user's name.
            MyAlias = StringUtils.GetRandomString(32);
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Initialize this object.
        /// </summary>
        /// <param name="application">Parent application.</param>
        public void Initialize(IValraVoApplication application)
        {
            // Must run before any other member that touches the sockets, chat room or message
            // instances, because all of them stay null until here.
            mApplication = application;
            // Received messages are applied only from this GUI update hook, never directly inside
            // the socket callbacks.
            mApplication.Core.OnGUIUpdate += mApplication_OnGUIUpdate;
            //
            ChatRoom = new ChatManager(application);
            //
            mNetworkClient = new PrireNexClient(mApplication);
            // Client and server both feed the same handler and the same queue, so the GUI update
            // treats packets alike whichever role this app plays.
            mNetworkClient.Socket.OnReceivedPacket += Socket_OnReceivedPacket;
            mNetworkClient.OnDetectedLocalServer += mNetworkClient_OnDetectedLocalServer;
            //
            mNetworkServer = new PrireNexServer(mApplication);
            mNetworkServer.OnReceivedPacket += Socket_OnReceivedPacket;
            //
            mReferenceMessage = new ReferenceMessage();
            mPatternMessage = new PatternMessage();
            mTrackMessage = new TrackMessage();
            mNoteMessage = new NoteMessage();
            mAlbumFormatMessage = new SongFormatMessage();
            mParameterMessage = new ParameterMessage();
            mMixerChannelMessage = new MixerChannelMessage();
            mEffectMessage = new EffectMessage();
            //
            mReferenceMessage.Initialize(mApplication);
            mPatternMessage.Initialize(mApplication);
            mTrackMessage.Initialize(mApplication);
            mNoteMessage.Initialize(mApplication);
            mAlbumFormatMessage.Initialize(mApplication);
            mParameterMessage.Initialize(mApplication);
            mMixerChannelMessage.Initialize(mApplication);
            mEffectMessage.Initialize(mApplication);
        }

        private void mNetworkClient_OnDetectedLocalServer()
        {
            // Forwards the client's detection event; the null check skips the call when no one has
            // subscribed.
            if (OnDetectedLocalServer != null)
            {
                OnDetectedLocalServer();
            }
        }

        private void mApplication_OnGUIUpdate()
        {
            // Count is read without the lock, so a packet that arrives just after the loop ends
            // waits for the next GUI update.
            if (mIncommingMessages.Count > 0)
            {
                // Set before the first handler runs, so any Update... call triggered while remote
                // changes are applied sends nothing. It is cleared in finally, so a handler that
                // throws cannot leave sending switched off.
                mInUse = true;
                try
                {
                    while (mIncommingMessages.Count > 0)
                    {
                        PrireNexMessageBase TPacket;
                        // Only the Dequeue is locked, so the socket side can keep enqueuing while
                        // a handler runs; if a handler throws, the messages behind it stay queued
                        // for a later update.
                        lock (mIncommingMessages)
                        {
                            TPacket = mIncommingMessages.Dequeue();
                        }
                        // Each received message is given the application before its handler runs,
                        // as the reusable outgoing messages are in Initialize.
                        if (TPacket is PrireNexMessageBase)
                        {
                            ((PrireNexMessageBase)TPacket).Initialize(mApplication);
                            //Check type
                            if (TPacket is SongFormatMessage)
                            {
                                // Dispatch is by runtime type, tested in this fixed order; the
                                // first matching branch handles the message.
                                RemoteLoadSong((SongFormatMessage)TPacket);
                            }
                            else if (TPacket is RequestResultMessage)
                            {
                                RemoteRequestResult((RequestResultMessage)TPacket);
                            }
                            else if (TPacket is NotifyMessage)
                            {
                                RemoteNotifyResult((NotifyMessage)TPacket);
                            }
                            else if (TPacket is ReferenceMessage)
                            {
                                RemoteUpdateReference((ReferenceMessage)TPacket);
                            }
                            else if (TPacket is PatternMessage)
                            {
                                RemoteUpdatePattern((PatternMessage)TPacket);
                            }
                            else if (TPacket is TrackMessage)
                            {
                                RemoteUpdateTrack((TrackMessage)TPacket);
                            }
                            else if (TPacket is NoteMessage)
                            {
                                RemoteUpdateNote((NoteMessage)TPacket);
                            }
                            else if (TPacket is ParameterMessage)
                            {
                                RemoteUpdateParameter((ParameterMessage)TPacket);
                            }
                            else if (TPacket is MixerChannelMessage)
                            {
                                RemoteMixerChannel((MixerChannelMessage)TPacket);
                            }
                            else if (TPacket is EffectMessage)
                            {
                                RemoteMixerChannelEffect((EffectMessage)TPacket);
                            }
                            else if (TPacket is RemoteDspInfoMessage)
                            {
                                RemoteRequestRemoteDspSettings((RemoteDspInfoMessage)TPacket);
                            }
                            else
                            {
                                // User, chat and every other message type that no branch above
                                // matches is passed to the chat room.
                                ChatRoom.OnReceivedChatRoomMessage(TPacket);
                            }
                        }
                    }
                }
                finally
                {
                    mInUse = false;
                }
            }
        }

        private void RemoteNotifyResult(NotifyMessage message)
        {
            // IsAlive needs no action, and DisconnectMe carries the leaving user's alias in
            // NotifyParameter. Any other value throws NotSupportedException out of the GUI update.
            var TType = message.Notify.Value;
            switch (TType)
            {
                case NotifyMessage.NotifyType.IsAlive:
                    {
                        break;
                    }
                case NotifyMessage.NotifyType.DisconnectMe:
                    {
                        var TAlias = message.NotifyParameter.Value;
                        var TUserEventMessage = new UserMessage();
                        TUserEventMessage.Alias.Value = TAlias;
                        TUserEventMessage.FromClient = message.FromClient;
                        TUserEventMessage.MessageType.Value = UserMessage.UserMessageType.Disconnected;
                        // Dictionary.Remove just returns false for an alias that never joined, and
                        // the chat room is still told about the disconnect.
                        mJoinedUsers.Remove(TAlias);
                        ChatRoom.OnReceivedChatRoomMessage(TUserEventMessage);
                        break;
                    }
                default:
                    throw new NotSupportedException();
            }
        }

        private void RemoteRequestResult(RequestResultMessage message)
        {
            // Message tells whether this is a question from the peer (Request) or the answer to
            // one this app sent (Result); Request names which of the supported requests it is.
            var TType = message.Message.Value;
            switch (TType)
            {
                case RequestResultMessage.MessageType.Request:
                    {
                        var TRequest = message.Request.Value;
                        switch (TRequest)
                        {
                            case RequestResultMessage.RequestType.ClientStartup:
                                {
                                    #region Register new user
                                    // Server side of the startup handshake: the client's alias
                                    // arrives in RequestParameter and is stored with the socket it
                                    // came from, which ClientHasDisconnect later matches on.
                                    var TUsername = message.RequestParameter.Value;
                                    var TUserMessage = new UserMessage();
                                    TUserMessage.Alias.Value = TUsername;
                                    TUserMessage.FromClient = message.FromClient;
                                    TUserMessage.MessageType.Value = UserMessage.UserMessageType.Connected;
                                    // Dictionary.Add throws ArgumentException if this alias has
                                    // already joined, which stops the rest of the handshake for
                                    // this message.
                                    mJoinedUsers.Add(TUsername, TUserMessage);
                                    ChatRoom.OnReceivedChatRoomMessage(TUserMessage);
                                    //
                                    var TUserMessageMy = new UserMessage();
                                    TUserMessageMy.Alias.Value = mApplication.Core.Network.MyAlias;
                                    // FromClient is null because this message describes the local
                                    // user rather than one who arrived through a socket.
                                    TUserMessageMy.FromClient = null;
                                    TUserMessageMy.MessageType.Value = UserMessage.UserMessageType.Idle;
                                    // Announces this app's own alias to the peer as Idle before
                                    // the song is sent.
                                    SendMessage(TUserMessageMy);
                                    #endregion

                                    #region Send song
                                    //Send file back
                                    var TFileFormat = new SongFormatMessage();
                                    // The current song is exported into memory, read back as bytes
                                    // and decoded as UTF-8 text because the message carries the
                                    // song as a string; RemoteLoadSong reverses these steps on the
                                    // receiving side.
                                    var TFormatExporter = new PrireNexExportFormat();
                                    TFormatExporter.Initialize(mApplication.Core);
                                    //
                                    var TMemoryStream = new System.IO.MemoryStream();
                                    //
                                    TFormatExporter.SaveSong(TMemoryStream, mApplication.Core.CurrentSong, false);
                                    // Rewinds after saving, so the read below starts at the first
                                    // byte rather than at the end of the written data.
                                    TMemoryStream.Position = 0;
                                    //
                                    var TData = new byte[TMemoryStream.Length];
                                    // The buffer is sized from the stream length, so this single
                                    // Read takes the whole exported song out of the MemoryStream.
                                    TMemoryStream.Read(TData, 0, TData.Length);
                                    TMemoryStream.Dispose();
                                    //
                                    var TText = System.Text.Encoding.UTF8.GetString(TData, 0, TData.Length);
                                    //
                                    TFileFormat.Data.Value = TText;
                                    // The song is sent ahead of the Result reply below, and that
                                    // reply makes the client ask for the user list when it
                                    // arrives.
                                    SendMessage(TFileFormat);
                                    //
                                    message.Message.Value = RequestResultMessage.MessageType.Result;
                                    // The received request is itself turned into the reply by
                                    // switching Message to Result; Request stays ClientStartup,
                                    // which is what the client's Result branch checks.
                                    SendMessage(message);
                                    //
                                    SoundEngine3.Debug.Log.Debug(this, "Sent song data to client.");
                                    #endregion
                                    break;
                                }
                            case RequestResultMessage.RequestType.GetCurrentUsers:
                                {
                                    // One UserMessage instance is refilled and sent once for each
                                    // joined user, every time marked Idle; when no users have
                                    // joined, nothing is sent.
                                    var TClientUserMessage = new UserMessage();
                                    foreach (var TUser in mJoinedUsers)
                                    {
                                        TClientUserMessage.MessageType.Value = UserMessage.UserMessageType.Idle;
                                        TClientUserMessage.Alias.Text = TUser.Value.Alias.Value;
                                        TClientUserMessage.IP.Value = TUser.Value.IP.Value;
                                        SendMessage(TClientUserMessage);
                                    }
                                    break;
                                }
                            default:
                                throw new NotSupportedException();
                        }
                        break;
                    }
                case RequestResultMessage.MessageType.Result:
                    {
                        // Client side: answers to requests this app sent earlier.
                        var TRequest = message.Request.Value;
                        switch (TRequest)
                        {
                            case RequestResultMessage.RequestType.GetCurrentUsers:
                                {
                                    // The server answers this request with separate UserMessages,
                                    // which the chat room handles, so a Result here needs no
                                    // action.
                                    break;
                                }
                            case RequestResultMessage.RequestType.ClientStartup:
                                {
                                    // Once the server confirms startup, the client asks for the
                                    // users already joined, which completes the handshake.
                                    var TRequestCurrentUsers = new RequestResultMessage();
                                    TRequestCurrentUsers.Initialize(mApplication);
                                    //
                                    TRequestCurrentUsers.Message.Value = RequestResultMessage.MessageType.Request;
                                    TRequestCurrentUsers.Request.Value = RequestResultMessage.RequestType.GetCurrentUsers;
                                    //
                                    SendMessage(TRequestCurrentUsers);
                                    break;
                                }
                            default:
                                throw new NotSupportedException();
                        }
                        break;
                    }
                default:
                    throw new NotSupportedException();
            }
        }

        private void RemoteLoadSong(SongFormatMessage message)
        {
            // The two controller flags are switched off only around ResetClear and set back to
            // true afterwards, whatever they held before.
            mApplication.Core.ZSController.AskSafety = false;
            mApplication.Core.ZSController.AutomaticCreateDefaultStuff = false;
            // The local song is cleared before the remote one is read into CurrentSong.
            mApplication.Core.ZSController.ResetClear();
            mApplication.Core.ZSController.AutomaticCreateDefaultStuff = true;
            mApplication.Core.ZSController.AskSafety = true;
            //
            String TXML = message.Data.Value;
            //
            PrireNexImportFormat TImport = new PrireNexImportFormat();
            TImport.Initialize(mApplication.Core);
            //
            var stream = new System.IO.MemoryStream();
            // The text is encoded back into UTF-8 bytes, the inverse of the export done in the
            // ClientStartup handling.
            var bytes = Encoding.UTF8.GetBytes(TXML);
            stream.Write(bytes, 0, bytes.Length);
            // Rewinds so OpenSong reads from the start of the bytes just written rather than from
            // their end.
            stream.Position = 0;
            //
            TImport.RemotableDspInfoWhenDspInfoIsNull = false;
            // The song is loaded into the existing CurrentSong object, and the UI is rebuilt
            // afterwards to show it.
            TImport.OpenSong(stream, mApplication.Core.CurrentSong, null);
            stream.Dispose();
            mApplication.Core.ZSController.RebuildUI();
        }

        /// <summary>
        /// Starts listening for the servers announced on the local network (once); each one found
        /// raises OnDetectedLocalServer.
        /// </summary>
        public void SearchLocalServers()
        {
            if (!mSearchingLocalServers)
            {
                mSearchingLocalServers = true;
                mNetworkClient.StartSearchLocalServers();
            }
        }

        /// <summary>
        /// Tell client connect to a server by specifying the ip address and port.
        /// </summary>
        /// <param name="ip">Ip of the server to connect.</param>
        /// <param name="port">Port of the server to connect.</param>
        public void ConnectClient(string ip, int port)
        {
            // Stored for ConnectClientResult, which the dialog calls with the user's answer and
            // which gets no address of its own.
            mConnectClientIP = ip;
            mConnectClientPort = port;
            DialogManager.Show("Connecting to remote PrireNex will clear the current song.\nWant to continue?", "Clear song", DialogButtons.YesNo, DialogIcon.None, new DialogResultCallback(ConnectClientResult));
        }

        private void ConnectClientResult(DialogButtonResult result, object parameter)
        {
            // Any answer other than Yes leaves the song and both sockets as they are.
            if (result == DialogButtonResult.Yes)
            {
                mApplication.Core.ZSController.AskSafety = false;
                mApplication.Core.ZSController.AutomaticCreateDefaultStuff = false;
                // The same guarded clear as in RemoteLoadSong, with the same flags switched off
                // and back on.
                mApplication.Core.ZSController.ResetClear();
                mApplication.Core.ZSController.AutomaticCreateDefaultStuff = true;
                mApplication.Core.ZSController.AskSafety = true;
                //
                if (mNetworkServer != null && mNetworkServer.Connected)
                {
                    // Switching to the client role first stops a running server, as StartServer
                    // disconnects the client before it listens.
                    mNetworkServer.Stop();
                }
                mNetworkClient.Connect(mConnectClientIP, mConnectClientPort);
            }
        }

        /// <summary>
        /// Start a server by the specified port.
        /// </summary>
        /// <param name="port">Starting port.</param>
        public void StartServer(int port)
        {
            // Switching to the server role first disconnects a connected client, as
            // ConnectClientResult stops the server before it connects.
            if (mNetworkClient != null && mNetworkClient.Connected)
            {
                mNetworkClient.Disconnect();
            }
            // Listens on the address given by Definitions.ServerListenIp with the port passed in.
            mNetworkServer.Start(Definitions.ServerListenIp, port);
        }

        /// <summary>
        /// Sends a message.
        /// </summary>
        /// <param name="message">Message to send.</param>
        internal void SendMessage(PrireNexMessageBase message)
        {
            // Sends through the client only while it is connected; in every other case the message
            // goes to the server's SendPacket.
            if (mNetworkClient != null && mNetworkClient.Connected)
            {
                mNetworkClient.SendPacket(message);
            }
            else
            {
                mNetworkServer.SendPacket(message);
            }
        }

        /// <summary>
        /// Called by both the client socket and the server. It only tags and queues the packet and
        /// leaves all handling to the GUI update.
        /// </summary>
        private void Socket_OnReceivedPacket(BaseSocketCommunication client, DataPackBase packet)
        {
            lock (mIncommingMessages)
            {
                // Packets that are not a PrireNexMessageBase are dropped without notice.
                if (packet is PrireNexMessageBase)
                {
                    var TMessage = (PrireNexMessageBase)packet;
                    // The sending socket is kept on the message; the startup handling stores it
                    // per user and ClientHasDisconnect compares against it.
                    TMessage.FromClient = client;
                    mIncommingMessages.Enqueue(TMessage);
                }
            }
        }
        #endregion
        #region Send / receive Reference

        /// <summary>
        /// Sends informations about a reference over the network.
        /// </summary>
        /// <param name="inPattern">The reference is belonging to.</param>
        /// <param name="reference">Reference add, trasnform or remove.</param>
        /// <param name="action">Action to perform on this reference on the remote app.</param>
        public void UpdateReference(Pattern inPattern,Reference reference, ReferenceMessage.ReferenceActionEnum action)
        {
            // Null arguments throw even while mInUse is suppressing sends.
            if (inPattern == null) throw new ArgumentNullException("inPattern");
            if (reference == null) throw new ArgumentNullException("reference");
            if (mInUse == false)
            {
                // Field widths: the ID as uint, the pattern ID and track index as ushort, and
                // start and length as float. Pattern IDs and track indexes must therefore fit 0 to
                // 65535, and times lose double precision.
                mReferenceMessage.ID.Value = (uint)reference.ID;
                mReferenceMessage.PatternId.Value = (ushort)inPattern.ID;
                mReferenceMessage.Start.Value = (float)reference.Start;
                mReferenceMessage.Length.Value = (float)reference.Length;
                mReferenceMessage.TrackIndex.Value = (ushort)reference.TrackStationIndex;
                //
                mReferenceMessage.ReferenceAction.Value = action;
                //
                SendMessage(mReferenceMessage);
            }
        }

        /// <summary>
        /// Received reference infos remotly.
        /// </summary>
        /// <param name="message">Message to read the reference informations from.</param>
        private void RemoteUpdateReference(ReferenceMessage message)
        {
            // TrackIndex arrives as a ushort and is read as a short: values up to 32767 keep their
            // value, and larger ones turn negative.
            var TReferenceId = (int)message.ID.Value;
            var TPatternId = (int)message.PatternId.Value;
            var TStart = message.Start.Value;
            var TLength = message.Length.Value;
            var TIndex = (short)message.TrackIndex.Value;
            var TAction = message.ReferenceAction.Value;
            //
            Pattern pat = mApplication.Core.SoundEngine.Sequencer.FindPattern(TPatternId);
            Reference result = null;
            //
            switch (TAction)
            {
                case ReferenceMessage.ReferenceActionEnum.Add:
                    // A reference removed here and put back by the sender's Undo keeps its ID.
                    result = mApplication.Core.SoundEngine.Sequencer.FindReference(TReferenceId);
                    // A removed reference that is found again is put back into the pattern as it
                    // is, instead of a second reference being created with the same ID.
                    if (result != null && !result.ExistOnArea)
                    {
                        mApplication.Core.SoundEngine.Sequencer.AddReference(pat, result);
                        break;
                    }
                    // Otherwise a new reference is created at the sent position and given the
                    // sender's ID, so later Transform, Remove and Delete messages find it.
                    result = mApplication.Core.ZSController.CreateReference(pat, TStart, TLength, TIndex);
                    mApplication.Core.SoundEngine.Sequencer.ConfigID(result, TReferenceId);
                    // When the created length differs from the sent one, automatic length fitting
                    // is turned off and the sent length is forced; a sent length of 3.5 then stays
                    // 3.5.
                    if (result.Length != TLength)
                    {
                        result.AutoJustifyLength = false;
                        result.Length = TLength;
                    }
                    break;
                case ReferenceMessage.ReferenceActionEnum.Transform:
                    // Transform expects the reference to exist; a null lookup result throws on the
                    // next line.
                    result = mApplication.Core.SoundEngine.Sequencer.FindReference(TReferenceId);
                    result.Start = TStart;
                    result.TrackStationIndex = TIndex;
                    if (result.Length != TLength)
                    {
                        result.AutoJustifyLength = false;
                        result.Length = TLength;
                    }
                    break;
                // Remove goes through the controller, while Delete calls the sequencer's
                // DeleteReference; only removed references are what the Add branch looks up by ID
                // to put back.
                case ReferenceMessage.ReferenceActionEnum.Remove:
                    result = mApplication.Core.SoundEngine.Sequencer.FindReference(TReferenceId);
                    mApplication.Core.ZSController.RemoveReference(result);
                    break;
                case ReferenceMessage.ReferenceActionEnum.Delete:
                    result = mApplication.Core.SoundEngine.Sequencer.FindReference(TReferenceId);
                    mApplication.Core.SoundEngine.Sequencer.DeleteReference(result);
                    break;
                default:
                    throw new NotSupportedException();
            }
        }
        #endregion
        #region Send / receive Pattern
        /// <summary>
        /// Sends informations about a pattern over the network.
        /// </summary>
        /// <param name="pattern">Pattern add, trasnform or remove.</param>
        /// <param name="action">Action to perform on this pattern on the remote app.</param>
        public void UpdatePattern(Pattern pattern, PatternMessage.PatternActionEnum action)
        {
            if (pattern == null) throw new ArgumentNullException("pattern");
            if (mInUse == false)
            {
                // Only the ID, name and action are sent; the receiver reads the name only for Add.
                mPatternMessage.ID.Value = (uint)pattern.ID;
                mPatternMessage.Name.Value = pattern.Name;
                //
                mPatternMessage.ReferenceAction.Value = action;
                //
                SendMessage(mPatternMessage);
            }
        }

        /// <summary>
        /// Received pattern infos remotly.
        /// </summary>
        /// <param name="message">Message to read the pattern informations from.</param>
        private void RemoteUpdatePattern(PatternMessage message)
        {
            var TPatternId = (int)message.ID.Value;
            var TName = message.Name.Value;
            var TAction = message.ReferenceAction.Value;
            //
            switch (TAction)
            {
                case PatternMessage.PatternActionEnum.Add:
                    // The pattern is created by name and then given the sender's ID, so later
                    // messages about it match.
                    Pattern newOne = mApplication.Core.ZSController.CreatePattern(TName);
                    mApplication.Core.SoundEngine.Sequencer.ConfigID(newOne, TPatternId);
                    break;
                case PatternMessage.PatternActionEnum.Remove:
                    Pattern pat = mApplication.Core.SoundEngine.Sequencer.FindPattern(TPatternId);
                    mApplication.Core.SoundEngine.Sequencer.RemovePattern(pat);
                    break;
                case PatternMessage.PatternActionEnum.IndexChanged:
                    // The message holds no index, so the order here stays as it is.
                    break;
                default:
                    throw new NotSupportedException();
            }
        }
        #endregion
        #region Send / receive Track
        /// <summary>
        /// Sends informations about a track over the network.
        /// </summary>
        /// <param name="track">Track add, trasnform or remove.</param>
        /// <param name="action">Action to perform on this track on the remote app.</param>
        public void UpdateTrack(Track track, TrackMessage.TrackActionEnum action)
        {
            if (track == null) throw new ArgumentNullException("track");
            if (mInUse == false)
            {
                mTrackMessage.ID.Value = (uint)track.ID;
                mTrackMessage.TrackAction.Value = action;
                mTrackMessage.Name.Value = track.Name;
                // track.DspSynthesizer must be set, because its Name and major Version are read
                // here; the receiver looks the synthesizer up by that name.
                mTrackMessage.SynthesizerName.Value = track.DspSynthesizer.Name;
                mTrackMessage.SynthesizerVersion.Value = (uint)track.DspSynthesizer.Version.Major;
                //
                SendMessage(mTrackMessage);
            }
        }

        /// <summary>
        /// Received track infos remotly.
        /// </summary>
        /// <param name="message">Message to read the track informations from.</param>
        private void RemoteUpdateTrack(TrackMessage message)
        {
            var TTrackId = (int)message.ID.Value;
            var TName = message.Name.Value;
            var TSynthesizerName = message.SynthesizerName.Value;
            var TSynthesizerVersion = message.SynthesizerVersion.Value;
            var TAction = message.TrackAction.Value;
            //
            switch (TAction)
            {
                case TrackMessage.TrackActionEnum.Add:
                    // Lookup order: the installed synthesizer with this name, then remote plugin
                    // info created by the import format, then the first available synthesizer.
                    var dspInfo = mApplication.Core.SoundEngine.DspPluginManager.FindDspInfo(TSynthesizerName,DspType.Synthesizer);
                    if (dspInfo == null)
                    {
                        dspInfo = PrireNexImportFormat.CreateRemoteDspPluginInfo(mApplication.Core.SoundEngine, TSynthesizerName, DspType.Synthesizer);
                    }
                    // As when a song is loaded, a synthesizer that is not installed here is replaced
                    // by the first one found.
                    if (dspInfo == null) dspInfo = mApplication.Core.SoundEngine.DspPluginManager.AvailableDspSynthesizers[0];
                    var newTrack = mApplication.Core.ZSController.CreateTrack(TName, dspInfo);
                    // The new track gets the sender's ID, so later Remove messages find it.
                    mApplication.Core.SoundEngine.Sequencer.ConfigID(newTrack, TTrackId);
                    break;
                case TrackMessage.TrackActionEnum.Remove:
                    var TrackremoveIt = mApplication.Core.SoundEngine.Sequencer.FindTrack(TTrackId);
                    mApplication.Core.ZSController.RemoveTrack(TrackremoveIt);
                    break;
                case TrackMessage.TrackActionEnum.IndexChanged:
                    // The message holds no index, so the order here stays as it is.
                    break;
                default:
                    throw new NotSupportedException();
            }
        }
        #endregion
        #region Send / receive Note

        /// <summary>
        /// Sends informations about a note over the network.
        /// </summary>
        /// <param name="inSequence">Parent sequence.</param>
        /// <param name="note">Note add, transform or remove.</param>
        /// <param name="action">Action to perform on this note on the remote app.</param>
        public void UpdateNote(Sequence inSequence,Note note, NoteMessage.NoteActionEnum action)
        {
            if (inSequence == null) throw new ArgumentNullException("inSequence");
            if (note == null) throw new ArgumentNullException("note");
            if (mInUse == false)
            {
                // The note, its track and its pattern are identified by ID; track and pattern IDs
                // travel as ushort and the note ID as uint.
                mNoteMessage.ID.Value = (uint)note.ID;
                mNoteMessage.TrackId.Value = (ushort)inSequence.ReferencedToTrack.ID;
                mNoteMessage.PatternId.Value = (ushort)inSequence.PatternParent.ID;
                mNoteMessage.NoteAction.Value = action;
                mNoteMessage.NoteKey.Value = note.NoteKey;
                mNoteMessage.NoteVelocity.Value = note.Velocity;
                mNoteMessage.Start.Value = (float)note.Start;
                mNoteMessage.Length.Value = (float)note.Length;
                // Pan is shifted into an unsigned byte: -127 becomes 0, 0 becomes 127 and 127
                // becomes 254, and RemoteUpdateNote subtracts 127 again.
                mNoteMessage.Pan.Value = (byte)(note.Pan+127);
                //
                SendMessage(mNoteMessage);
            }
        }

        /// <summary>
        /// Received note infos remotly.
        /// </summary>
        /// <param name="message">Message to read the note informations from.</param>
        private void RemoteUpdateNote(NoteMessage message)
        {
            var TNoteId = (int)message.ID.Value;
            var TPatternId = (int)message.PatternId.Value;
            var TTrackId = (int)message.TrackId.Value;
            var TNoteKey = message.NoteKey.Value;
            var TNoteVelocity = message.NoteVelocity.Value;
            var TStart = message.Start.Value;
            var TLength = message.Length.Value;
            // Reverses the shift made on sending: a received 127 gives pan 0, and 0 gives -127.
            var TPan = (sbyte)(message.Pan.Value - 127);
            var TAction = message.NoteAction.Value;
            //
            Pattern pat = mApplication.Core.SoundEngine.Sequencer.FindPattern(TPatternId);
            Track trk = null;
            //
            trk = mApplication.Core.SoundEngine.Sequencer.FindTrack(TTrackId);
            switch (TAction)
            {
                case NoteMessage.NoteActionEnum.Add:
                    // An existing note with this ID is reused, otherwise a new one is created; it
                    // then goes into the sequence for this track and pattern, which is created if
                    // missing.
                    var TNote = mApplication.Core.SoundEngine.Sequencer.FindNote(TNoteId);
                    if (TNote == null)
                    {
                        TNote = mApplication.Core.SoundEngine.Sequencer.CreateNote();
                    }
                    //
                    var TSeq = pat.FindSequence(trk);
                    if (TSeq == null)
                    {
                        TSeq = mApplication.Core.SoundEngine.Sequencer.CreateSequence(trk, pat);
                    }
                    //
                    TSeq.AddNote(TNote);
                    // The note's values are assigned after it has been added to its sequence.
                    TNote.NoteKey = TNoteKey;
                    TNote.Velocity = TNoteVelocity;
                    TNote.Pan = TPan;
                    TNote.Length = TLength;
                    TNote.Start = TStart;
                    break;
                case NoteMessage.NoteActionEnum.Transform:
                    var Note = mApplication.Core.SoundEngine.Sequencer.FindNote(TNoteId);
                    Note.NoteKey = TNoteKey;
                    Note.Velocity = TNoteVelocity;
                    Note.Pan = TPan;
                    Note.Length = TLength;
                    Note.Start = TStart;
                    break;
                case NoteMessage.NoteActionEnum.Remove:
                    var RemovedNote = mApplication.Core.SoundEngine.Sequencer.FindNote(TNoteId);
                    // Remove detaches the note through its own BelongsToSequence link, while
                    // Delete hands the note to the sequencer's DeleteNote.
                    RemovedNote.BelongsToSequence.RemoveNote(RemovedNote);
                    break;
                case NoteMessage.NoteActionEnum.Delete:
                    var DeletedNote = mApplication.Core.SoundEngine.Sequencer.FindNote(TNoteId);
                    mApplication.Core.SoundEngine.Sequencer.DeleteNote(DeletedNote);
                    break;
                default:
                    // Unknown actions are ignored here, while the other Remote... handlers throw
                    // NotSupportedException for them.
                    break;
            }
            return;
        }
        #endregion

        #region Send / Receive Parameter
        /// <summary>
        /// Sends informations about a parameter over the network.
        /// </summary>
        /// <param name="Parameter">Parameter whose value is sent.</param>
        /// <param name="value">New value of the parameter.</param>
        public void UpdateDspParameter(ParameterProperties Parameter,double value)
        {
            if (Parameter == null) throw new ArgumentNullException("Parameter");
            if (mInUse == false)
            {
                // The DSP is identified by the parameter owner's ID and the parameter by its ID as
                // ushort; the value sent is the parameter's current RawValue as float.
                mParameterMessage.DspID.Value = (uint)Parameter.Owner.ID;
                mParameterMessage.ParameterIndex.Value = (ushort)Parameter.ID;
                mParameterMessage.Value.Value = (float)Parameter.RawValue;
                //
                SendMessage(mParameterMessage);
            }
        }

        /// <summary>
        /// Received parameter infos remotly.
        /// </summary>
        /// <param name="message">Message to read the parameter informations from.</param>
        private void RemoteUpdateParameter(ParameterMessage message)
        {
            var TDspInstanceID = (int)message.DspID.Value;
            var TParameterIndex = (int)message.ParameterIndex.Value;
            var TValue = message.Value.Value;
            //
            var instance = mApplication.Core.SoundEngine.GetParameterizedAudioInstance(TDspInstanceID);
            // Messages for an unknown DSP, one with no parameters, or an index outside the
            // parameter list are ignored; with 4 parameters, index 4 returns here.
            if (instance == null || instance.Parameters == null || TParameterIndex < 0 || TParameterIndex >= instance.Parameters.Count())
            {
                return;
            }
            instance.Parameters[TParameterIndex].RawValue = TValue;
        }
        #endregion

        #region Send / Receive Mixer channel /

        #region EFFECT

        /// <summary>
        /// Sends informations about a mixer channel effect over the network.
        /// </summary>
        /// <param name="mixerChannel">Mixer channel to add the effect.</param>
        /// <param name="effect">Mixer channel's new effect.</param>
        /// <param name="action">Action to perform on this mixer channel effect on the remote app.</param>
        public void UpdateMixerChannelEffect(MixerChannel mixerChannel,BaseDspPluginInstance effect, EffectMessage.EffectActionEnum action)
        {
            if (mixerChannel == null) throw new ArgumentNullException("mixerChannel");
            if (effect == null) throw new ArgumentNullException("effect");
            // Transform needs the index the effect had before it moved, and only the other
            // overload takes that.
            if (action == EffectMessage.EffectActionEnum.Transform) throw new NotSupportedException("UpdateMixerChannelEffect with action as Transform need to call the overloaded function with the oldEffectIndex parameter instead.");
            if (mInUse == false)
            {
                mEffectMessage.ID.Value = (uint)effect.ID;
                mEffectMessage.MixerChannelID.Value = (uint)mixerChannel.ID;
                // Index is the effect's current position within the mixer channel.
                mEffectMessage.Index.Value = (ushort)mixerChannel.GetEffectIndex(effect);
                mEffectMessage.DspName.Value = effect.Name;
                mEffectMessage.DspVersion.Value = (uint)effect.Version.Major;
                //
                mEffectMessage.EffectAction.Value = action;
                //
                SendMessage(mEffectMessage);
            }
        }

        /// <summary>
        /// Sends informations about a mixer channel effect over the network.
        /// </summary>
        /// <param name="mixerChannel">Mixer channel to add the effect.</param>
        /// <param name="effect">Mixer channel's new effect.</param>
        /// <param name="oldEffectIndex">Effect's index to transform with.</param>
        /// <param name="action">Action to perform on this mixer channel effect on the remote app.</param>
        public void UpdateMixerChannelEffect(MixerChannel mixerChannel, BaseDspPluginInstance effect, int oldEffectIndex, EffectMessage.EffectActionEnum action)
        {
            if (mixerChannel == null) throw new ArgumentNullException("mixerChannel");
            if (effect == null) throw new ArgumentNullException("effect");
            if (mInUse == false)
            {
                mEffectMessage.ID.Value = (uint)effect.ID;
                mEffectMessage.MixerChannelID.Value = (uint)mixerChannel.ID;
                mEffectMessage.Index.Value = (ushort)mixerChannel.GetEffectIndex(effect);
                // OldIndex is set only by this overload; the other overload leaves whatever the
                // reused message last held.
                mEffectMessage.OldIndex.Value = (ushort)oldEffectIndex;
                mEffectMessage.DspName.Value = effect.Name;
                mEffectMessage.DspVersion.Value = (uint)effect.Version.Major;
                //
                mEffectMessage.EffectAction.Value = action;
                //
                SendMessage(mEffectMessage);
            }
        }

        /// <summary>
        /// Received mixer channel effect infos remotly.
        /// </summary>
        /// <param name="message">Message to read the mixer channel effect informations from.</param>
        private void RemoteMixerChannelEffect(EffectMessage message)
        {
            //Parameters
            var TMixerChannelId = (int)message.MixerChannelID.Value;
            // Effects are located by their index within the mixer channel.
            var TEffectId = (int)message.ID.Value;
            var TEffectIndex = (int)message.Index.Value;
            var TOldEffectIndex = (int)message.OldIndex.Value;
            var TDspName = message.DspName.Value;
            var TDspVersion = message.DspVersion.Value; //Not used for now!
            var TEffectAction = message.EffectAction.Value;
            //Processing
            switch (TEffectAction)
            {
                case EffectMessage.EffectActionEnum.Add:
                    var mixerChannel = mApplication.Core.SoundEngine.Mixerboard.FindMixerChannel(TMixerChannelId);
                    // Same lookup order as for tracks, except that an effect with no info at all
                    // is skipped rather than replaced.
                    var dspInfo = mApplication.Core.SoundEngine.DspPluginManager.FindDspInfo(TDspName,DspType.Effect);
                    if (dspInfo == null)
                    {
                        dspInfo = PrireNexImportFormat.CreateRemoteDspPluginInfo(mApplication.Core.SoundEngine, TDspName, DspType.Effect);
                    }
                    // As when a song is loaded, an effect that is not installed here is left out.
                    if (dspInfo == null) break;
                    var dspInstance = mApplication.Core.SoundEngine.DspPluginManager.CreateDspInstance(dspInfo);
                    mApplication.Core.ZSController.AddEffect(mixerChannel, dspInstance);
                    break;
                case EffectMessage.EffectActionEnum.Transform:
                    var mixerChannelTransform = mApplication.Core.SoundEngine.Mixerboard.FindMixerChannel(TMixerChannelId);
                    // Transform takes the effect at the old index and passes it to SetEffectIndex
                    // with the new one; OldIndex 0 with Index 2 hands the first effect over with
                    // index 2.
                    var effectTransform = mixerChannelTransform.GetEffect(TOldEffectIndex);
                    mApplication.Core.ZSController.SetEffectIndex(mixerChannelTransform, effectTransform, TEffectIndex);
                    break;
                case EffectMessage.EffectActionEnum.Delete:
                    var mixerChannelDelete = mApplication.Core.SoundEngine.Mixerboard.FindMixerChannel(TMixerChannelId);
                    var effectDelete = mixerChannelDelete.GetEffect(TEffectIndex);
                    // Safety prompts are turned off only for this delete and set back to true
                    // afterwards.
                    mApplication.Core.ZSController.AskSafety = false;
                    mApplication.Core.ZSController.DeleteEffect(mixerChannelDelete, effectDelete, false);
                    mApplication.Core.ZSController.AskSafety = true;
                    break;
                default:
                    throw new NotSupportedException();
            }
        }
        #endregion

        #region Main mixer channels

        /// <summary>
        /// Sends informations about a mixer channel over the network.
        /// </summary>
        /// <param name="mixerChannel">Mixer channel add, trasnform or remove.</param>
        /// <param name="action">Action to perform on this mixer channel on the remote app.</param>
        public void UpdateMixerChannel(MixerChannel mixerChannel, MixerChannelMessage.MixerChannelActionEnum action)
        {
            if (mixerChannel == null) throw new ArgumentNullException("mixerChannel");
            if (mInUse == false)
            {
                // Only the ID, name and action travel; the receiver uses the name for Add and
                // Transform.
                mMixerChannelMessage.ID.Value = (uint)mixerChannel.ID;
                mMixerChannelMessage.MixerChannelName.Value = mixerChannel.Name;
                //
                mMixerChannelMessage.MixerChannelAction.Value = action;
                //
                SendMessage(mMixerChannelMessage);
            }
        }

        /// <summary>
        /// Received mixer channel infos remotly.
        /// </summary>
        /// <param name="message">Message to read the mixer channel informations from.</param>
        private void RemoteMixerChannel(MixerChannelMessage message)
        {
            var TMixerChannelId = (int)message.ID.Value;
            var TName = message.MixerChannelName.Value;
            var TAction = message.MixerChannelAction.Value;
            //
            switch (TAction)
            {
                case MixerChannelMessage.MixerChannelActionEnum.Add:
                    var newMixerChannel = mApplication.Core.ZSController.CreateMixerChannel(TName);
                    // The new channel gets the sender's ID, so later Transform and Delete messages
                    // find it.
                    mApplication.Core.SoundEngine.Mixerboard.ConfigId(newMixerChannel, TMixerChannelId);
                    break;
                case MixerChannelMessage.MixerChannelActionEnum.Transform:
                    mApplication.Core.ZSController.ChangeMixerChannelName(mApplication.Core.SoundEngine.Mixerboard.FindMixerChannel(TMixerChannelId), TName);
                    break;
                case MixerChannelMessage.MixerChannelActionEnum.Delete:
                    var mixerChannelDelete = mApplication.Core.SoundEngine.Mixerboard.FindMixerChannel(TMixerChannelId);
                    // Safety prompts are turned off only for this removal and set back to true
                    // afterwards.
                    mApplication.Core.ZSController.AskSafety = false;
                    mApplication.Core.ZSController.RemoveMixerChannel(mixerChannelDelete, false);
                    mApplication.Core.ZSController.AskSafety = true;
                    break;
                default:
                    throw new NotSupportedException();
            }
        }
        #endregion

        #endregion

        #region Remote client dsp settings

        /// <summary>
        /// Request theh informations of a remote synthesizer.
        /// </summary>
        internal void RequestRemoteDspSettings(RemoteDspInfoMessage remoteDsp)
        {
            if (remoteDsp == null) throw new ArgumentNullException("remoteDsp");
            // The same message type carries both the request and its answer, and IsRequest tells
            // them apart when it arrives.
            SendMessage(remoteDsp);
        }

        private void RemoteRequestRemoteDspSettings(RemoteDspInfoMessage result)
        {
            var TDspID = (int)result.DspID.Value;
            // The lookup result is cast before the branch is chosen; a null result passes through
            // the cast unchanged.
            var TInstance = (BaseDspPluginInstance)mApplication.Core.SoundEngine.GetParameterizedAudioInstance(TDspID);
            //
            if (result.IsRequest.Value == false)
            {
                // An answer is applied only to a DummyDsp instance; a missing instance or one of
                // any other type ignores it.
                var remoteInstance = TInstance as DummyDsp;
                if (remoteInstance == null)
                {
                    return;
                }
                remoteInstance.SetProperties(
                    (int)result.MidiInputChannelCount.Value, (int)result.MidiOutputChannelCount.Value,
                    (int)result.PluginTypeVersion.Value, (int)result.VendorVersion.Value, result.VendorString.Text);
                //
                var TParamCount = Math.Min(
                    Math.Min(result.ParameterNames.Count, result.ParameterMinValues.Count),
                    Math.Min(result.ParameterMaxValues.Count, result.ParameterValues.Count));
                // Parameters are built only up to the shortest of the four lists, each with an ID
                // equal to its position; 4 names, 4 minimums, 3 maximums and 4 values give 3
                // parameters.
                for (int i = 0; i < TParamCount; i++)
                {
                    var parameter = new RemoteParameter(remoteInstance);
                    parameter.SetId(i);
                    parameter.Label = result.ParameterNames[i].Text;
                    parameter.MinValue = result.ParameterMinValues[i].Value;
                    parameter.MaxValue = result.ParameterMaxValues[i].Value;
                    parameter.RawValue = result.ParameterValues[i].Value;
                    remoteInstance.AddParameter(parameter);
                }
            }
            else
            {
                // Request side: the requested DSP must exist locally, otherwise
                // PrireNexHostException is thrown out of the GUI update.
                if (TInstance == null) throw new PrireNexHostException(String.Format("Dsp with id '{0}' is not found when remote app want it as remote dsp.",TDspID));
                // Each local parameter's label, range and raw value are appended to the received
                // message's lists in parameter order, so index i in every list refers to the same
                // parameter.
                foreach (var TParameter in TInstance.Parameters)
                {
                    result.ParameterNames.Add(new TypeString(TParameter.Label));
                    result.ParameterMinValues.Add(new TypeFloat32 { Value = (float)TParameter.MinValue });
                    result.ParameterMaxValues.Add(new TypeFloat32 { Value = (float)TParameter.MaxValue });
                    result.ParameterValues.Add(new TypeFloat32 { Value = (float)TParameter.RawValue });
                }
                result.VendorString.Text = TInstance.PluginInfo;
                // The same message is switched to an answer and sent back through
                // RequestRemoteDspSettings.
                result.IsRequest.Value = false;
                RequestRemoteDspSettings(result);
            }
        }
        #endregion

        public void Dispose()
		{
            // Either socket is still null if Initialize never ran, and the null-conditional calls
            // then skip it.
            mNetworkClient?.Dispose();
            mNetworkServer?.Dispose();
        }

        /// <summary>
        /// Handles a socket going away by finding the first joined user who arrived through that
        /// socket.
        /// </summary>
        internal void ClientHasDisconnect(BaseSocketCommunication client)
        {
            // Send user disconnected message...
            foreach (var TUser in mJoinedUsers)
            {
                if (TUser.Value.FromClient == client)
                {
                    var TNotifyEventMessage = new UserMessage();
                    TNotifyEventMessage.MessageType.Value = UserMessage.UserMessageType.Disconnected;
                    TNotifyEventMessage.Alias.Text = TUser.Key;
                    // The remaining clients are told through the server that this user left, and
                    // then the local chat room is told.
                    mNetworkServer.SendPacket(TNotifyEventMessage);
                    //
                    ChatRoom.OnReceivedChatRoomMessage(TNotifyEventMessage);
                    mJoinedUsers.Remove(TUser.Key);
                    // Leaving the loop right after Remove is needed, because continuing to
                    // enumerate a Dictionary after changing it throws InvalidOperationException.
                    break;
                }
            }
        }
	}
}
