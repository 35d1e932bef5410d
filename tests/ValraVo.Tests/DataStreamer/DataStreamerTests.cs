/*
 * Exercises the DataStreamer messaging stack end to end. Covered here: a pack with one field of
 * each wire type round-trips through serialize and deserialize, chat clients connect and route
 * text by alias through a chat server, and packets larger than the socket buffers arrive whole and
 * in order over TCP. Malformed data must give null and exactly one error, and a built-in message
 * ID cannot be registered again. The static constructor installs the thread, socket and AES
 * services once, before any test runs, because the socket and chat code obtain them from that
 * shared manager.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using DataStreamer;
using DataStreamer.CompleteManagements;
using DataStreamer.CompleteManagements.ChatEngine;
using DataStreamer.Messages;
using DataStreamer.Messages.Collections;
using DataStreamer.Sockets;
using DataStreamer.Types;
using SharpDepend.Classes.Security;
using SharpDepend.Classes.Sockets;
using SharpDepend.Classes.Threading;
using Xunit;
using Services = SharpDepend.Manager;

namespace ValraVo.Tests.DataStreamer
{
    public class DataStreamerTests
    {
        /// <summary>
        /// Shared by every sender and receiver; the broken-packet theory gives the receiver Magic +
        /// 1 to make it refuse the data.
        /// </summary>
        const uint Magic = 0x193E73A2;
        /// <summary>
        /// How long each wait for an expected message or packet lasts before the test fails.
        /// </summary>
        static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);

        static DataStreamerTests()
        {
            Services.ThreadManager = new ThreadManager();
            Services.SocketClientManager = new ClientManager();
            Services.SocketServerManager = new ServerManager();
            Services.AESSecurityManager = new AESManager();
        }

        /// <summary>
        /// Data pack with ID 1 holding one field of every tested type.
        /// </summary>
        class AllFields : DataPackBase
        {
            public TypeBoolean Flag; public TypeFloat32 Gain; public TypeBinary Blob; public TypeEnum<SocketMode> Mode;
            public TypeList<TypeString> Names; public TypeIP Address; public TypeString Text; public TypeStringASCII Ascii;
            public TypeUInteger2 U2; public TypeUInteger5 U5; public TypeUInteger7 U7; public TypeUInteger10 U10;
            public TypeUInteger64 U64; public Node Tree;

            public AllFields() : base(1) { }

            /// <summary>
            /// Narrow unsigned integers sit between byte-sized and variable-length fields, so each
            /// must read back unchanged whatever its neighbours' widths.
            /// </summary>
            protected override void InitializePayload(List<IBitStreamer> p)
            {
                p.Add(Flag = new TypeBoolean()); p.Add(U5 = new TypeUInteger5()); p.Add(Gain = new TypeFloat32());
                p.Add(Blob = new TypeBinary()); p.Add(U2 = new TypeUInteger2()); p.Add(Mode = new TypeEnum<SocketMode>());
                p.Add(Names = new TypeList<TypeString>()); p.Add(U7 = new TypeUInteger7()); p.Add(Address = new TypeIP());
                p.Add(Text = new TypeString()); p.Add(Ascii = new TypeStringASCII()); p.Add(U10 = new TypeUInteger10());
                p.Add(U64 = new TypeUInteger64()); p.Add(Tree = new Node());
            }
        }

        [Fact]
        public void MessageWithEachFieldTypeReadsBackEqual()
        {
            var manager = new DataPacketManager(Magic);
            // Registered under 1, the same ID the pack passes to its base constructor.
            manager.RegisterDataPack(typeof(AllFields), 1);
            var sent = new AllFields();
            sent.Flag.Value = true; sent.U5.Value = 17; sent.Gain.Value = -1.5e-3f; sent.Blob.Data = new byte[] { 0, 255, 7 };
            sent.U2.Value = 3; sent.Mode.Value = SocketMode.Client; sent.Names.Add(new TypeString("a")); sent.Names.Add(new TypeString("åß"));
            // U2 = 3, U7 = 127, U10 = 1023 and U64 = ulong.MaxValue are the largest value of each
            // width; the strings include non-ASCII characters.
            sent.U7.Value = 127; sent.Address.Value = "192.168.1.20"; sent.Text.Value = "Grüße"; sent.Ascii.Value = "iv+/=";
            sent.U10.Value = 1023; sent.U64.Value = ulong.MaxValue; sent.Tree.Name = "song";
            // Giving sent.Tree to the constructor makes track its only child, which Assert.Single
            // checks after the round trip.
            var track = new Node(sent.Tree) { Name = "track" };
            track.Properties.Add(new Property("tempo", 120.5));
            track.Properties.Add(new Property("title", "Bass"));

            var back = (AllFields)manager.Deserialize(manager.Serialize(sent));

            Assert.True(back.Flag.Value); Assert.Equal(17, back.U5.Value); Assert.Equal(-1.5e-3f, back.Gain.Value);
            Assert.Equal(new byte[] { 0, 255, 7 }, back.Blob.Data); Assert.Equal(3, back.U2.Value);
            Assert.Equal(SocketMode.Client, back.Mode.Value); Assert.Equal(new[] { "a", "åß" }, back.Names.ConvertAll(n => n.Text));
            Assert.Equal(127, back.U7.Value); Assert.Equal("192.168.1.20", back.Address.Value); Assert.Equal("Grüße", back.Text.Value);
            Assert.Equal("iv+/=", back.Ascii.Value); Assert.Equal(1023, back.U10.Value); Assert.Equal(ulong.MaxValue, back.U64.Value);
            Assert.Equal("song", back.Tree.Name);
            Node backTrack = Assert.Single(back.Tree.Nodes);
            Assert.Equal("track", backTrack.Name);
            // The tempo is given as a double but is expected back as the float 120.5f.
            Assert.Equal(120.5f, backTrack.Properties[0].Value);
            Assert.Equal("Bass", backTrack.Properties[1].Value);
        }

        [Fact]
        public void ChatClientsHandshakeAndTalkByAliasThroughTheServer()
        {
            // The chat server and clients are given no port, so this machine-wide named mutex
            // keeps concurrent test runs from using it at once; a run waits up to two minutes for
            // it.
            using var port999 = new Mutex(false, "Global\\ValraVo.Tests.ChatPort999");
            Assert.True(port999.WaitOne(TimeSpan.FromMinutes(2)));
            var server = new ChatServer(Magic);
            var serverNews = new BlockingCollection<string>();
            // The server reports each connection as a text message, checked in the order clients
            // join.
            server.OnGotMessage += serverNews.Add;
            ChatClient alice = null, bob = null, second = null;
            try
            {
                alice = new ChatClient(Magic, "127.0.0.1", "alice");
                Assert.True(serverNews.TryTake(out string news, Timeout));
                Assert.Equal("'alice' has connected.", news);
                bob = new ChatClient(Magic, "127.0.0.1", "bob");
                Assert.True(serverNews.TryTake(out news, Timeout));
                Assert.Equal("'bob' has connected.", news);
                // Both handshakes have finished with the security step accepted.
                Assert.True(alice.Client.SecurityAccepted && bob.Client.SecurityAccepted);

                var toAlice = new BlockingCollection<string>();
                var toBob = new BlockingCollection<string>();
                alice.OnGotMessage += toAlice.Add;
                bob.OnGotMessage += toBob.Add;

                alice.Send("hello bob", "bob");
                Assert.True(toBob.TryTake(out string got, Timeout));
                Assert.Equal("hello bob", got);

                // A message to an unknown alias comes back to its sender as an error text.
                alice.Send("hello?", "carol");
                Assert.True(toAlice.TryTake(out got, Timeout));
                Assert.Equal("Alias 'carol' do not exist!", got);

                // An alias already in use is refused, and the same client can connect with another.
                var refused = new BlockingCollection<string>();
                // Hooked before the second client connects so the refusal sent to the new
                // connection is caught; its text is not checked.
                server.Server.OnClientAccepted += (s, client) => client.OnMessage += refused.Add;
                second = new ChatClient(Magic, "127.0.0.1", "bob");
                Assert.True(refused.TryTake(out got, Timeout));
                // The refused client tries again on the same connection by sending a connect
                // message with a free alias.
                var retry = new ChatClientConnect();
                retry.Alias.Value = "dave";
                second.Client.SendPacket(retry);
                Assert.True(serverNews.TryTake(out news, Timeout));
                Assert.Equal("'dave' has connected.", news);
            }
            finally
            {
                // Runs on failure too, so sockets close and the mutex is released instead of
                // holding other runs for two minutes.
                alice?.Client.Disconnect();
                bob?.Client.Disconnect();
                second?.Client.Disconnect();
                server.Server.Disconnect();
                port999.ReleaseMutex();
            }
        }

        [Fact]
        public void PacketsSentRightAfterConnectArriveWholeAndInOrder()
        {
            // Port 0 asks the system for a free port; the listener is stopped so the server can
            // bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            var received = new BlockingCollection<DataPackBase>();
            var server = new ServerClient(new DataPacketManager(Magic), SocketMode.Server);
            // Every accepted remote client queues each packet it receives.
            server.OnClientAccepted += (s, remote) => remote.OnReceivedPacket += (c, p) => received.Add(p);
            server.Start("127.0.0.1", port);
            var client = new ServerClient(new DataPacketManager(Magic), SocketMode.Client);
            try
            {
                client.Start("127.0.0.1", port);
                // Longer than the sockets' 64-byte buffers, and sent back to back.
                for (int i = 0; i < 3; ++i)
                {
                    // Three hundred characters each, with a different letter per packet, so both
                    // wholeness and order can be checked.
                    var beat = new Hartbeat();
                    beat.TestString.Value = new string((char)('a' + i), 300);
                    client.SendPacket(beat);
                }
                for (int i = 0; i < 3; ++i)
                {
                    Assert.True(received.TryTake(out DataPackBase packet, Timeout));
                    Assert.Equal(new string((char)('a' + i), 300), ((Hartbeat)packet).TestString.Value);
                }
            }
            finally
            {
                client.Disconnect();
                server.Disconnect();
            }
        }

        /// <summary>
        /// Cases: the receiver expects another magic number, the receiver never registered the
        /// packet ID, or the last three bytes are cut off.
        /// </summary>
        public static TheoryData<string, uint, int> BrokenPackets => new TheoryData<string, uint, int>
        {
            { "foreign magic number", Magic + 1, 0 },
            { "packet ID not registered", Magic, 0 },
            { "cut short", Magic, 3 },
        };

        [Theory]
        [MemberData(nameof(BrokenPackets))]
        public void BrokenPacketIsRefusedWithAnError(string fault, uint receiverMagic, int cutBytes)
        {
            var sender = new DataPacketManager(Magic);
            var receiver = new DataPacketManager(receiverMagic);
            sender.RegisterDataPack(typeof(ChatMessage), ChatMessage.ID);
            // Only the unregistered-ID case leaves the receiver without the ChatMessage type.
            if (fault != "packet ID not registered")
            {
                receiver.RegisterDataPack(typeof(ChatMessage), ChatMessage.ID);
            }
            var errors = new List<string>();
            receiver.OnError += (m, error) => errors.Add(error);
            var message = new ChatMessage();
            message.Message.Value = "hello";
            byte[] data = sender.Serialize(message);

            // With cutBytes 0 the range keeps the whole array, so only the magic or registration
            // fault applies.
            Assert.Null(receiver.Deserialize(data[..(data.Length - cutBytes)]));
            Assert.Single(errors);
        }

        [Fact]
        public void IdOfABuiltInMessageCannotBeTakenAgain()
        {
            var manager = new DataPacketManager(Magic);
            // HandshakeMessage.ID is already taken by a built-in message, so registering another
            // type under it throws.
            Assert.Throws<ArgumentException>(() => manager.RegisterDataPack(typeof(ChatMessage), HandshakeMessage.ID));
        }
    }
}
