using SharpDepend.Datatypes;
using ValraVo.Tests.Core;
using Xunit;

namespace ValraVo.Tests.Gui
{
    [Collection("SoundEngine")]
    public class PageControlTests
    {
        [Fact]
        public void MixerBoardRoomDrawsAStripInEachChannelsColour()
        {
            using (var rig = new CoreRig())
            {
                // The page draws on the display of the host's mixer board view (256 x 128).
                var display = (HeadlessDisplay)rig.IC.HostApplication.MixerboardInterface.CurrentGraphicsHost;
                display.Load();
                var channels = rig.Core.SoundEngine.Mixerboard.MixerChannels;
                rig.IC.ChangeMixerChannelColor(channels[0], Color.Red);
                rig.IC.ChangeMixerChannelColor(channels[1], Color.Blue);

                rig.Timer.Fire();

                // Strips are half the height wide, the master's first; the scope line (y 7) of
                // each is drawn in its channel's colour.
                int first = display.Pixel(96, 7), second = display.Pixel(160, 7);
                Assert.True((first >> 16 & 0xFF) > 0x80 && (first & 0xFFFF) == 0, first.ToString("X8"));
                Assert.True((second & 0xFF) > 0x80 && (second & 0xFFFF00) == 0, second.ToString("X8"));
            }
        }
    }
}
