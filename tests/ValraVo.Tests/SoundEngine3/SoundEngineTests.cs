/*
 * Drives a SoundEngine offline through an EngineRig and checks the rendered left channel for each
 * note's onset, pitch and silence, for an effect's gain, and for the EQ curve's index lookup. Play
 * puts a test synthesizer on a mixer channel and a track, fills a pattern with notes, and
 * references that pattern before starting playback. It renders two buffers before playing so that
 * measurements start from a settled mixer.
 */
using System;
using System.Linq;
using SoundEngine3;
using SoundEngine3.SequenceContent;
using Xunit;

namespace ValraVo.Tests.SoundEngine3
{
    /// <summary>Only one SoundEngine may exist at a time, so these never run in parallel.</summary>
    [Collection("SoundEngine")]
    public class SoundEngineTests
    {
        [Fact]
        public void SequencePlaysItsNotesThroughTheMixerAtTheirPitchAndTime()
        {
            using var rig = new EngineRig();
            // Key 69 should sound at 440 Hz and key 81, an octave up, at 880 Hz. A start of 960 is
            // one beat, so the second note is expected at sample 22050.
            double[] left = Play(rig, 70, (69, 0), (81, 960));

            // One beat at 120 bpm is 22050 samples; each note lasts half a beat.
            Func<int, int> onset = from => Array.FindIndex(left, from, x => Math.Abs(x) > 1e-6);
            // The first note must begin within two samples of the start.
            Assert.InRange(onset(0), 0, 2);
            Assert.InRange(EngineRig.Frequency(left, 500, 10500, OfflineDriver.Rate), 438, 442);
            // Starting the search at 11100 passes the end of the first note, which falls at sample
            // 11025. The next nonzero sample should be the second note's onset.
            Assert.InRange(onset(11100), 22049, 22053);
            Assert.InRange(EngineRig.Frequency(left, 22600, 32600, OfflineDriver.Rate), 876, 884);
            // The second note ends at sample 33075. Past 33200 every sample must be exactly zero.
            Assert.All(left.Skip(33200), x => Assert.Equal(0, x));
        }

        [Fact]
        public void NoteOnTheCycleEndIsNotPlayedWhereTheCycleStartsAgain()
        {
            using var rig = new EngineRig();
            // The cycle ends after eight beats, 176400 samples.
            double[] left = Play(rig, 370, (69, 0), (81, 960 * 8));

            // At 960 * 8 the 880 Hz note sits on the cycle end. After the cycle restarts, the
            // window measures 440 Hz, which is the first note again, not the higher note.
            Assert.InRange(EngineRig.Frequency(left, 176900, 186900, OfflineDriver.Rate), 438, 442);
        }

        /// <summary>A pattern of half-beat notes on a sine synthesizer's track, played from its start.</summary>
        static double[] Play(EngineRig rig, int buffers, params (byte key, double start)[] keys)
        {
            SequenceEngine sequencer = rig.Engine.Sequencer;
            TestDsp synth = rig.Create(rig.Dsps.Synth);
            synth.MixerChannel = rig.Engine.Mixerboard.CreateMixerChannel("Lead");
            Track track = sequencer.CreateTrack("Lead");
            track.DspSynthesizer = synth;
            Pattern pattern = sequencer.CreatePattern("Verse");
            sequencer.AddPattern(pattern);
            Sequence notes = sequencer.CreateSequence(track, pattern);
            foreach (var (key, start) in keys)
            {
                Note note = sequencer.CreateNote();
                note.NoteKey = key;
                note.Start = start;
                // A length of 480 is half a beat, which is 11025 samples.
                note.Length = 480;
                notes.AddNote(note);
            }
            sequencer.AddReference(pattern, sequencer.CreateReference(pattern));
            rig.Driver.Render(2); // lets the mixer's volume ramps settle

            rig.Engine.Play();
            return rig.Driver.Render(buffers);
        }

        [Fact]
        public void EffectOnAMixerChannelChangesThatChannelsOutput()
        {
            using var rig = new EngineRig();
            var channel = rig.Engine.Mixerboard.CreateMixerChannel("Lead");
            TestDsp synth = rig.Create(rig.Dsps.Synth);
            synth.MixerChannel = channel;
            TestDsp effect = rig.Create(rig.Dsps.Effect);
            effect.Gain = 0.5;
            synth.PressNote(69, 127, 0);
            // The dry peak, measured after the first 1024 samples, is the reference level for the
            // effect.
            double dry = rig.Driver.Render(8).Skip(1024).Max();

            channel.AddEffect(effect);
            double wet = rig.Driver.Render(8).Skip(1024).Max();

            // A gain of 0.5 should halve the peak, within one part in a thousand.
            Assert.InRange(wet / dry, 0.499, 0.501);
            Assert.Same(effect, Assert.Single(rig.Engine.DspPluginManager.GetAllUsedDspEffects()));
            Assert.Same(synth, Assert.Single(rig.Engine.DspPluginManager.GetAllUsedDspSynthesizers()));
        }

        /// <summary>The EQ curve's place for a frequency: the first entry at or above it, else the last.</summary>
        [Fact]
        public void NearestIndexIsTheFirstEntryAtOrAboveThePosition()
        {
            int[] frequencies = { 10, 20, 30 };
            Assert.Equal(1, SMath.FindNearestIndex(15, frequencies));
            Assert.Equal(2, SMath.FindNearestIndex(25, frequencies));
            Assert.Equal(2, SMath.FindNearestIndex(35, frequencies));
        }
    }
}
