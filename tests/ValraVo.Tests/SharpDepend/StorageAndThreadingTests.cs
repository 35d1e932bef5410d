/*
 * Checks two things. A three-level node tree with string and double properties must save and load
 * unchanged through each of three data formats. The thread-safe call queue must run its queued
 * calls in order and only once.
 */
using System.IO;
using SharpDepend.Classes.Threading;
using SharpDepend.Storage;
using SharpDepend.Storage.DataFormats;
using Xunit;

namespace ValraVo.Tests.SharpDepend
{
    public class StorageAndThreadingTests
    {
        public static TheoryData<IDataFormat> Formats => new TheoryData<IDataFormat> { new SelreliaBinary(), new SimpleC(), new SimpleC2() };

        [Theory]
        [MemberData(nameof(Formats))]
        public void NodeTreeRoundTripsThroughEachFormat(IDataFormat format)
        {
            var file = new CustomNodeFile(format) { Name = "Album" };
            file.AddProperty("Title", "First light");
            var song = new CustomNode(file) { Name = "Song" };
            song.AddProperty("Tempo", 120.5);
            var track = new CustomNode(song) { Name = "Track" };
            track.AddProperty("Name", "Bass line");

            var stream = new MemoryStream();
            file.Save(stream);

            var loaded = new CustomNodeFile(format);
            // The bytes go into a new stream because the saved stream's position sits at its end.
            loaded.Load(new MemoryStream(stream.ToArray()));

            Assert.Equal("First light", loaded.GetPropertyValue("Title"));
            CustomNode loadedSong = Assert.Single(loaded.Nodes);
            Assert.Equal("Song", loadedSong.Name);
            // The value comes back as the double 120.5, not as text.
            Assert.Equal(120.5, loadedSong.GetPropertyValue<double>("Tempo"));
            Assert.Equal("Bass line", Assert.Single(loadedSong.Nodes).GetPropertyValue("Name"));
        }

        [Fact]
        public void CallQueueRunsQueuedCallsInOrderOnce()
        {
            var queue = new CallQueueThreadSafe();
            var calls = new System.Collections.Generic.List<int>();
            for (int i = 0; i < 5; i++)
            {
                // Each pass takes its own copy because the lambdas run after the loop. If they
                // shared i, all five would add 5.
                int n = i;
                queue.QueueCall(() => calls.Add(n));
            }

            queue.CallAll();
            // The second CallAll must add nothing, which shows the first one empties the queue.
            queue.CallAll();

            Assert.Equal(new[] { 0, 1, 2, 3, 4 }, calls);
        }
    }
}
