using System.IO;
using System.Linq;
using SoundEngine3.SequenceContent;
using Xunit;

namespace ValraVo.Tests.Core
{
    /// <summary>The core's jobs as a front end drives them through RaltaToCore and its InterfaceController.</summary>
    [Collection("SoundEngine")]
    public class CoreJobTests
    {
        [Fact]
        public void NewAlbumWithSongIsCreatedOnDisk()
        {
            using (var rig = new CoreRig())
            {
                rig.NewAlbum("First");

                var album = rig.Core.CurrentAlbum;
                Assert.Equal("First", album.Filename);
                Assert.Same(rig.Core.CurrentSong, Assert.Single(album.Songs));
                Assert.Equal("First", rig.Core.CurrentSong.SongName);
                Assert.True(File.Exists(rig.Path2("docs/Albums/First.zssln")));
                Assert.True(File.Exists(rig.Path2("docs/Albums/First/First.zssong")));
                Assert.Equal("Default", Assert.Single(rig.Core.SoundEngine.Sequencer.Tracks).Name);
                Assert.Equal("Default", Assert.Single(rig.Core.SoundEngine.Sequencer.Patterns).Name);
            }
        }

        [Fact]
        public void FifthTrackIsRefusedInTheDemo()
        {
            using (var rig = new CoreRig())
            {
                rig.NewAlbum("Demo");
                for (int i = 2; i <= 4; i++)
                    Assert.NotNull(rig.IC.CreateTrack("Track " + i, "Modulizer"));

                Assert.Null(rig.IC.CreateTrack("Track 5", "Modulizer"));
                Assert.Equal(4, rig.Core.SoundEngine.Sequencer.Tracks.Count);
                Assert.Contains(rig.Dialogs.Shown, m => m.Contains("demo version"));
            }
        }
    }
}
