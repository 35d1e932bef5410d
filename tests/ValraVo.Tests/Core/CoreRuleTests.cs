/*
 * Tests of the core's import format choice, the refusal of a file that is no album, content files
 * copied on save, and the demo's mixer channel cap. Each test builds its own CoreRig in a using
 * block, so the rig is disposed when the test ends.
 */
using System.IO;
using System.Linq;
using RaltaTo.Core.Album;
using Xunit;

namespace ValraVo.Tests.Core
{
    /// <summary>Rules the album jobs rest on: format choice, content files, the demo caps.</summary>
    [Collection("SoundEngine")]
    public class CoreRuleTests
    {
        /// <summary>
        /// Only the ending decides: ".ZSSLN" in capitals is still an album format, ".zssong" is a
        /// format but not an album, and ".mid" is no import format.
        /// </summary>
        [Theory]
        [InlineData("a/Song.ZSSLN", true, true)]
        [InlineData("a/Song.zssong", true, false)]
        [InlineData("a/Song.mid", false, false)]
        public void FormatIsChosenByFileEndingIgnoringCase(string path, bool found, bool isAlbum)
        {
            using (var rig = new CoreRig())
            {
                bool album;
                // A null format means the ending is unknown.
                Assert.Equal(found, rig.Core.GetImportFormat(path, out album) != null);
                Assert.Equal(isAlbum, album);
            }
        }

        /// <summary>A file that is no album, or no file at all, is refused; the album is kept and the page usable again.</summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void FileThatIsNoAlbumIsRefusedAndTheAlbumKept(bool exists)
        {
            using (var rig = new CoreRig())
            {
                rig.NewAlbum("Kept");
                string path = rig.Path2("x.zssln");
                // When exists is false no file is written, so the open meets a missing path
                // instead of bad content.
                if (exists)
                    File.WriteAllText(path, "not an album");

                rig.IC.OpenAlbum(path);
                // Drain runs the queued open so the refusal dialog is shown before the checks.
                rig.Drain();

                Assert.Contains(rig.Dialogs.Shown, m => m.Contains(path));
                Assert.Equal("Kept", rig.Core.CurrentAlbum.Filename);
                Assert.Equal(RaltaTo.Core.LoadingState.Ready, rig.Core.LoadingState);
            }
        }

        [Fact]
        public void ContentTakenInIsCopiedIntoTheAlbumOnSaveAndListedAgain()
        {
            using (var rig = new CoreRig())
            {
                rig.NewAlbum("Samples");
                string outside = rig.Path2("kick.wav");
                File.WriteAllBytes(outside, new byte[] { 1, 2, 3 });

                // The relative path is only the file name, and the bytes reach the album folder
                // only at SaveAlbum.
                ContentFile content = rig.IC.CopyFileItemToAlbum(outside);
                Assert.Equal("kick.wav", content.RelativeFilePath);
                rig.IC.SaveAlbum();
                Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(rig.Path2("docs/Albums/Samples/kick.wav")));

                bool loaded = false;
                rig.IC.OnSongLoaded += () => loaded = true;
                rig.IC.OpenAlbum(rig.Path2("docs/Albums/Samples.zssln"));
                // The open finishes on the pumped queue, so the wait ends when OnSongLoaded has
                // set loaded.
                rig.Pump(() => loaded);
                ContentFile listed = Assert.Single(rig.Core.CurrentAlbum.Paths.OfType<ContentFile>());
                Assert.Equal(rig.Path2("docs/Albums/Samples/kick.wav"), listed.FromAlbumFilePath);
            }
        }

        [Fact]
        public void FifthMixerChannelIsRefusedInTheDemo()
        {
            using (var rig = new CoreRig())
            {
                rig.NewAlbum("Mix");
                Assert.NotNull(rig.IC.CreateMixerChannel("Drums"));
                Assert.NotNull(rig.IC.CreateMixerChannel("Keys"));

                // The test expects four channels in all after this refusal, so this third create
                // is the fifth channel.
                Assert.Null(rig.IC.CreateMixerChannel("Vocals"));
                Assert.Equal(4, rig.Core.SoundEngine.Mixerboard.MixerChannels.Count);
            }
        }
    }
}
