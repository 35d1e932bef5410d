using System;
using System.IO;
using System.Linq;
using SoundEngine3.DspPlugins;
using ValraVo.DspPlugins.Synthesizers;
using Xunit;

namespace ValraVo.Tests.Dsp
{
    [Collection("SoundEngine")]
    public class AudioSampleTests
    {
        /// <summary>
        /// An audio file added to the song (as a file dropped on the track area) becomes an
        /// AudioSample track; its note plays the file as it is from its start to its end, through
        /// the note's release, and is silent before and after.
        /// </summary>
        [Fact]
        public void AudioTrackFromAWavFilePlaysTheFileOnANote()
        {
            using var rig = new DspRig();
            string path = rig.Rig.Path2("docs/tone.wav");
            File.WriteAllBytes(path, BuiltInDspTests.Wav(rig.Rate));

            Assert.NotNull(rig.Rig.IC.GetAudioPatternFrom(new FileItem(path, null, rig.Rig.Core.Library)));
            BaseDspPluginInstance synth = rig.Engine.Sequencer.Tracks.Single(t => t.DspSynthesizer is AudioSample).DspSynthesizer;

            double[] before = rig.Render(synth, 2);
            synth.PressNote(48, 127, 0);
            synth.ReleaseNote(48, 0, 0);
            double[] played = rig.Render(synth, (int)rig.Rate / rig.Size + 2);

            Assert.Equal(0, DspRig.Rms(before, 0, before.Length));
            for (int i = 0; i < rig.Rate; i += 7)
                Assert.Equal(0.5 * Math.Sin(2 * Math.PI * 440 * i / rig.Rate), played[i], 1e-3);
            Assert.Equal(0, DspRig.Rms(played, (int)rig.Rate, played.Length));
        }
    }
}
