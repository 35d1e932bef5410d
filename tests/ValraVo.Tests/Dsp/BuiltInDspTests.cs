using System;
using System.IO;
using System.Linq;
using RaltaTo.Core.Album.ProjectFormats;
using RaltaTo.Core.Components.Calculator;
using RaltaTo.Core.Formats;
using RaltaTo.Core.Utils;
using SharpDepend;
using SharpDepend.Storage;
using SoundEngine3.AudioFile;
using SoundEngine3.AudioProcessing;
using SoundEngine3.AudioProcessing.Filters;
using SoundEngine3.DspPlugins;
using SoundEngine3.SequenceContent;
using ValraVo.DspPlugins;
using ValraVo.DspPlugins.Synthesizers;
using ValraVo.DspPlugins.Synthesizers.Nodesizer;
using ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine;
using ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.Modules.HighLevel;
using ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.Waveforms;
using ValraVo.Tests.Gui;
using Xunit;

namespace ValraVo.Tests.Dsp
{
    [Collection("SoundEngine")]
    public class BuiltInDspTests
    {
        /// <summary>
        /// Pressed and released on the synthesizer as the sequencer does; the Layer sounds through
        /// the Modulizer of the track it maps.
        /// </summary>
        [Theory]
        [InlineData("Modulizer")]
        [InlineData("SamplerSynth")]
        [InlineData("Layer")]
        public void SynthesizerIsSilentBeforeANoteSoundsDuringItAndStopsAfterRelease(string name)
        {
            using var rig = new DspRig();
            BaseDspPluginInstance synth = rig.Create(name, DspType.Synthesizer), sounding = synth;
            if (name == "SamplerSynth")
            {
                var node = new CustomNode();
                var item = new CustomNode(new CustomNode(node) { Name = "Notes" });
                item.AddProperty("IsEmbedded", true);
                item.AddProperty("K", 60);
                item.AddProperty("P", "tone.wav");
                item.AddProperty("S", HexConverter.ToHex(Wav(rig.Rate)));
                synth.LoadData(node);
                synth.FindParameter("Loop").RawValue = 1;
            }
            else if (name == "Layer")
            {
                sounding = rig.Create("Modulizer", DspType.Synthesizer);
                Track track = rig.Engine.Sequencer.CreateTrack("Lead");
                track.DspSynthesizer = sounding;
                ((Layer)synth).LayerMaps.Add(track, new Layer.LayerMap { Synthesizer = track, NoteStart = 0, NoteEnd = 127 });
            }

            double[] before = rig.Render(sounding, 3);
            synth.PressNote(60, 100, 0);
            double[] during = rig.Render(sounding, 3);
            synth.ReleaseNote(60, 0, 0);
            double[] after = rig.Render(sounding, 3);

            Assert.Equal(0, DspRig.Rms(before, 0, before.Length));
            Assert.True(DspRig.Rms(during, 0, during.Length) > 0.05);
            Assert.Equal(0, DspRig.Rms(after, 0, after.Length));
        }

        /// <summary>A chord released on the last frame of a buffer, its three note-offs crowding the buffer's end, stops.</summary>
        [Fact]
        public void ModulizerChordReleasedOnTheLastFrameOfABufferStops()
        {
            using var rig = new DspRig();
            BaseDspPluginInstance synth = rig.Create("Modulizer", DspType.Synthesizer);
            foreach (byte key in new byte[] { 60, 64, 67 })
                synth.PressNote(key, 100, 0);
            rig.Render(synth, 2);
            foreach (byte key in new byte[] { 60, 64, 67 })
                synth.ReleaseNote(key, 0, rig.Size - 1);
            rig.Render(synth, 1);

            double[] after = rig.Render(synth, 3);
            Assert.Equal(0, DspRig.Rms(after, 0, after.Length));
        }

        /// <summary>
        /// A song whose Layer track comes before the track it maps, saved and opened again: the
        /// sequencer's note on the layer's track sounds through the mapped track's Modulizer.
        /// </summary>
        [Fact]
        public void OpenedSongsLayerTrackSoundsThroughTheTrackItMapsAfterIt()
        {
            using var rig = new DspRig();
            var driver = new ValraVo.Tests.SoundEngine3.OfflineDriver();
            rig.Engine.AudioManager.AddPluginManager(driver);
            rig.Engine.AudioManager.SetPluginDevice(driver.AvailableSoundDevices[0], 512, 44100);
            var ic = rig.Rig.IC;
            rig.Rig.NewAlbum("Layered");
            Track layer = ic.CreateTrack("Layer", "Layer"), lead = ic.CreateTrack("Lead", "Modulizer");
            ((Layer)layer.DspSynthesizer).LayerMaps.Add(lead, new Layer.LayerMap { Synthesizer = lead, NoteStart = 0, NoteEnd = 127 });
            Pattern pattern = ic.CreatePattern("Verse");
            ic.AddNote(rig.Engine.Sequencer.CreateSequence(layer, pattern), 0, 960, 60, 100);
            ic.CreateReference(pattern, 0, 960, 1);
            ic.SaveAlbum();
            bool opened = false;
            ic.OnSongLoaded += () => opened = true;
            ic.OpenAlbum(rig.Rig.Core.CurrentAlbum.FromAlbumFilePath);
            rig.Rig.Pump(() => opened);

            ic.Play();
            double[] played = driver.Render(20);

            Assert.True(DspRig.Rms(played, 0, played.Length) > 0.05);
        }

        /// <summary>
        /// A test signal of 200 Hz and 8 kHz (or an impulse) goes through the effect buffer by
        /// buffer as the mixer channel passes it; the Modulizer effect has a LowPass module in its
        /// patch.
        /// </summary>
        [Theory]
        [InlineData("Compressor")]
        [InlineData("Distortion")]
        [InlineData("Delay")]
        [InlineData("Equalizer2")]
        [InlineData("Flanger")]
        [InlineData("FreeEqualizer")]
        [InlineData("Resonance")]
        [InlineData("Reverb")]
        [InlineData("Side chaining")]
        [InlineData("StereoSplitter")]
        [InlineData("Modulizer")]
        public void EffectChangesATestSignalAsItsKindImplies(string name)
        {
            using var rig = new DspRig();
            BaseDspPluginInstance effect = rig.Create(name, DspType.Effect);
            int n = rig.Size * 12, from = rig.Size * 6;
            double[] mix = rig.Sines(n, (200, 0.4), (8000, 0.4)), sine = rig.Sines(n, (200, 0.5)), impulse = new double[n];
            impulse[5000] = 1;
            Func<double[], double> highs = y => rig.Amplitude(y, from, n, 8000) / rig.Amplitude(y, from, n, 200);
            double[][] output;
            switch (name)
            {
                case "Compressor": // lowers the peaks above its threshold
                    effect.FindParameter("Threshold %").RawValue = 5;
                    output = rig.Process(effect, sine, sine);
                    Assert.True(output[0].Skip(from).Max() < 0.9 * 0.5);
                    break;
                case "Distortion": // adds the third harmonic
                    effect.FindParameter("Dist").RawValue = 0.9;
                    output = rig.Process(effect, sine, sine);
                    Assert.True(rig.Amplitude(output[0], from, n, 600) > 0.1);
                    break;
                case "Delay": // repeats an impulse later, where the input is silent, at any tempo
                case "Flanger":
                    rig.Rig.IC.Tempo = 127.5;
                    output = rig.Process(effect, impulse, impulse);
                    Assert.True(output[0].Skip(5001).Max() > 0.1);
                    break;
                case "Reverb": // leaves a tail long after an impulse
                    output = rig.Process(effect, impulse, impulse);
                    Assert.True(DspRig.Rms(output[0], 5000 + (int)rig.Rate / 10, n) > 0.0005);
                    break;
                case "Equalizer2": // filters remove the highs and keep the lows
                case "FreeEqualizer":
                case "Resonance":
                case "Modulizer":
                    if (name == "Equalizer2") effect.FindParameter("High").RawValue = 0;
                    if (name == "Resonance") effect.FindParameter("Cutoff").RawValue = 0.1;
                    if (name == "FreeEqualizer")
                    {
                        effect.FindParameter("Param 1 Type").RawValue = (int)BiquadType.Lowpass;
                        effect.FindParameter("Param 1 Freq").RawValue = 0.57;
                    }
                    if (name == "Modulizer")
                    {
                        ModuleManager patch = ((BaseModulizer)effect).mModuleManager;
                        var lowPass = new LowPassModule(patch);
                        patch.AddSubModule(lowPass);
                        lowPass.Input.FromOutput = patch.AudioInput.Left;
                        patch.Out.Left.FromOutput = lowPass.Output;
                    }
                    output = rig.Process(effect, mix, mix);
                    Assert.True(highs(output[0]) < 0.2 * highs(mix));
                    Assert.True(rig.Amplitude(output[0], from, n, 200) > 0.3);
                    break;
                case "Side chaining": // ducks at the start of each beat while the song plays
                    rig.Engine.Play();
                    double ppq = rig.Context.Samples_To_PPQ(rig.Size), first = 0, middle = 0;
                    var buffer = new BaseAudioBuffer(this);
                    buffer.SetChannels(2, rig.Size);
                    for (int b = 0; b < 6; b++)
                    {
                        rig.Engine.Sequencer.Time.PpqPosition = (b + 1) * ppq;
                        Array.Copy(sine, buffer.Channels[0].Samples, rig.Size);
                        Array.Copy(sine, buffer.Channels[1].Samples, rig.Size);
                        effect.Process(buffer, buffer);
                        if (b == 0) first = DspRig.Rms(buffer.Channels[0].Samples, 0, rig.Size);
                        if (b == 5) middle = DspRig.Rms(buffer.Channels[0].Samples, 0, rig.Size);
                    }
                    rig.Engine.Stop();
                    Assert.True(first < 0.3 * middle);
                    break;
                case "StereoSplitter": // delays the right channel by its split
                    effect.FindParameter("Split in samples").RawValue = 300;
                    output = rig.Process(effect, impulse, impulse);
                    Assert.Equal(1, output[0][5000]);
                    int right = Array.IndexOf(output[1], output[1].Max());
                    Assert.InRange(right, 5290, 5310);
                    break;
            }
        }

        /// <summary>
        /// Saved and loaded through the project format's DSP data, a changed patch (square wave,
        /// a LowPass module before Out) plays the same samples in a new Modulizer.
        /// </summary>
        [Fact]
        public void ModulizerPatchSavedAndLoadedSoundsTheSame()
        {
            using var rig = new DspRig();
            var saved = (BaseModulizer)rig.Create("Modulizer", DspType.Synthesizer);
            ModuleManager patch = saved.mModuleManager;
            var lowPass = new LowPassModule(patch);
            patch.AddSubModule(lowPass);
            lowPass.Input.FromOutput = patch.Modules.OfType<OscilatorModule>().Single().Output;
            patch.Out.Left.FromOutput = lowPass.Output;
            patch.Out.Right.FromOutput = lowPass.Output;
            lowPass.ParameterFrequency.RawValue = 800;
            patch.Modules.OfType<BasicWaveformsModule>().Single().ParameterWaveform.RawValue = (int)WaveForm.Sqr;
            var node = new CustomNode();
            PrireNexExportFormat.SaveDspDataAndParameters(saved, node);

            var loaded = (BaseModulizer)rig.Create("Modulizer", DspType.Synthesizer);
            var fresh = rig.Create("Modulizer", DspType.Synthesizer);
            PrireNexImportFormat.LoadDspDataAndParameters(rig.Rig.Core.CurrentSong, loaded, node, rig.Rig.Core, new ProblemHandler(rig.Rig.Core), null);
            foreach (var synth in new[] { saved, loaded, fresh }) synth.PressNote(60, 100, 0);

            double[] expected = rig.Render(saved, 3);
            Assert.Empty(loaded.Errors);
            Assert.Equal(expected, rig.Render(loaded, 3));
            Assert.NotEqual(expected, rig.Render(fresh, 3));
        }

        /// <summary>
        /// Shown as a front end shows it: the manager asks for the host window, whose display the
        /// editor then draws on at each GUI update.
        /// </summary>
        [Theory]
        [InlineData("Modulizer", DspType.Synthesizer)]
        [InlineData("SamplerSynth", DspType.Synthesizer)]
        [InlineData("Layer", DspType.Synthesizer)]
        [InlineData("Modulizer", DspType.Effect)]
        [InlineData("Compressor", DspType.Effect)]
        [InlineData("FreeEqualizer", DspType.Effect)]
        [InlineData("Side chaining", DspType.Effect)]
        public void EditorOpensInTheHostWindowAndDraws(string name, DspType type)
        {
            using var rig = new DspRig();
            HostWindow window = null;
            rig.Dsps.OnHostWindowShow += dsp => window = new HostWindow(dsp);
            BaseDspPluginInstance shown = rig.Create(name, type);

            shown.ShowWindow(rig.Rig);
            rig.Rig.Timer.Fire();
            window.Close();

            Assert.Same(shown, window.DspPluginInstance);
            Assert.Contains(window.Display.Host.BackBuffer, pixel => (pixel & 0xffffff) != 0);
        }

        /// <summary>
        /// The track menu's replace of a Layer whose editor the DSP window opened, then the track
        /// removed: nothing throws, and the replaced Layer has left the engine.
        /// </summary>
        [Fact]
        public void ReplacedLayerLeavesTheEngineAndItsTrackIsThenRemoved()
        {
            using var rig = new DspRig();
            rig.Dsps.OnHostWindowShow += dsp => new HostWindow(dsp);
            rig.Rig.NewAlbum("Replaced");
            DspPluginInfo Info(string name) => rig.Engine.DspPluginManager.AvailableDspSynthesizers.Single(i => i.Name == name && i.PluginManager == rig.Dsps);
            rig.Rig.IC.CreateTrack("Lead", Info("Modulizer"));
            Track bass = rig.Rig.IC.CreateTrack("Bass", Info("Layer"));
            BaseDspPluginInstance layer = bass.DspSynthesizer;
            layer.ShowWindow(rig.Rig);
            rig.Rig.Timer.Fire();

            rig.Rig.IC.ReplaceTrack(bass, Info("Modulizer"));
            rig.Rig.IC.RemoveTrack(bass);
            rig.Rig.Drain();

            Assert.True(layer.IsDeleted);
        }

        /// <summary>Settings' Run benchmark: the native tests are N/A here, the managed ones report a time.</summary>
        [Fact]
        public void BenchmarkReportsItsManagedTestsWhereTheNativeLibraryDoesNotServeIt()
        {
            using var rig = new DspRig();
            var results = new System.Collections.Generic.List<string>();

            rig.Rig.IC.RunBenchmarkSync(2, results.Add);
            rig.Rig.Pump(() => results.Contains(null));

            string report = results[results.Count - 2];
            Assert.Contains("ReverbNonStatic: N/A", report);
            Assert.Matches("ReverbStatic: [0-9.E-]+ ms", report);
            Assert.EndsWith("DONE!", report);
        }

        /// <summary>A Modulizer's Mix module whose inputs are all taken away goes silent.</summary>
        [Fact]
        public void MixModuleWithNoInputLeftIsSilent()
        {
            using var rig = new DspRig();
            var effect = (BaseModulizer)rig.Create("Modulizer", DspType.Effect);
            ModuleManager patch = effect.mModuleManager;
            var mix = new MixModule(patch);
            patch.AddSubModule(mix);
            mix.Input1.FromOutput = patch.AudioInput.Left;
            patch.Out.Left.FromOutput = mix.Out;
            double[] sine = rig.Sines(rig.Size * 4, (200, 0.5));
            Assert.True(rig.Process(effect, sine, sine)[0].Max() > 0.1);

            mix.Input1.FromOutput = null;
            Assert.All(rig.Process(effect, sine, sine)[0], x => Assert.Equal(0, x));
        }

        /// <summary>
        /// A Modulizer's Sidechaining module with no fall drops to its volume at the beat and gives
        /// numbers there.
        /// </summary>
        [Fact]
        public void SidechainingModuleWithNoFallGivesNumbersAtTheBeat()
        {
            using var rig = new DspRig();
            var effect = (BaseModulizer)rig.Create("Modulizer", DspType.Effect);
            ModuleManager patch = effect.mModuleManager;
            var sidechain = new SidechaningModule(patch);
            patch.AddSubModule(sidechain);
            sidechain.Input.FromOutput = patch.AudioInput.Left;
            patch.Out.Left.FromOutput = sidechain.Output;
            sidechain.Parameters[1].RawValue = 0; // Fall
            // Each buffer starts just before the beat.
            rig.Engine.Sequencer.Time.PpqPosition = rig.Context.PpqResolution - 5;
            double[] sine = rig.Sines(rig.Size * 2, (200, 0.5));

            Assert.All(rig.Process(effect, sine, sine)[0], x => Assert.False(double.IsNaN(x)));
        }

        /// <summary>
        /// The Modulizer's Algorithm module computes its expression per sample: a function, nested
        /// brackets and a scalar variable, the same on every buffer.
        /// </summary>
        [Fact]
        public void AlgorithmExpressionGivesItsValueOnEveryBuffer()
        {
            var calculator = new CalculatorEngine(3);
            calculator['T'] = new double[] { 0, 1, 2 };
            calculator['B'] = 2.0;
            calculator.Expression = "2*sin(T)+(1+(2*(3+B)))*B";
            var values = new double[3];
            for (int buffer = 0; buffer < 2; buffer++)
            {
                calculator.GetResults(values);
                for (int i = 0; i < values.Length; i++)
                    Assert.Equal(2 * Math.Sin(i) + 22, values[i], 2);
            }
        }

        /// <summary>
        /// Setting an input's FromOutput connects both ends; an output of another kind is refused
        /// and leaves the input unconnected; clearing it disconnects both ends.
        /// </summary>
        [Fact]
        public void InputConnectsOnlyToAnOutputItsTypeCanTake()
        {
            using var rig = new DspRig();
            ModuleManager patch = ((BaseModulizer)rig.Create("Modulizer", DspType.Synthesizer)).mModuleManager;
            OscilatorModule oscilator = patch.Modules.OfType<OscilatorModule>().Single();
            var lowPass = new LowPassModule(patch);
            patch.AddSubModule(lowPass);

            Assert.Throws<NotSupportedException>(() => lowPass.Input.FromOutput = patch.MidiInput.MidiOut);
            Assert.False(lowPass.Input.IsConnected);
            Assert.DoesNotContain(lowPass.Input, patch.MidiInput.MidiOut.ConnectedInputs);

            lowPass.Input.FromOutput = oscilator.Output;
            Assert.Contains(lowPass.Input, oscilator.Output.ConnectedInputs);
            // A wire moved where it would close a loop is refused, and stays where it was.
            Assert.True(lowPass.Output.CheckCircularConnection(lowPass.Input));
            Assert.Same(oscilator.Output, lowPass.Input.FromOutput);
            lowPass.Input.FromOutput = null;
            Assert.DoesNotContain(lowPass.Input, oscilator.Output.ConnectedInputs);
        }

        sealed class HostWindow : BaseDspPluginInstanceHostWindow, IGuiDspPluginHostWindow
        {
            public readonly HeadlessDisplay Display = new HeadlessDisplay(320, 240);
            public HostWindow(BaseDspPluginInstance dsp) : base(dsp) { }
            public IGraphicsDisplay GraphicsDisplay => Display;
            public override event EventHandler OnClosed;
            public override void Show() => ((GuiDspPlugin)DspPluginInstance.UIAdapter).EditorOpen(this);
            public override void Close()
            {
                ((GuiDspPlugin)DspPluginInstance.UIAdapter).EditorOpen(null);
                OnClosed?.Invoke(this, EventArgs.Empty);
            }
            protected override void OnSetDspPlugin(BaseDspPluginInstance dsp) { }
        }

        /// <summary>A second of a 440 Hz stereo tone as a 16-bit WAV file.</summary>
        internal static byte[] Wav(double rate)
        {
            var file = (AudioFileBase<WaveDescription>)new WaveFileDescription().CreateInstance();
            var stream = new MemoryStream();
            file.Create(stream, new WaveDescription { Channels = 2, SampleRate = (int)rate, Depth = 16 });
            Channel left = new Channel(), right = new Channel();
            left.SetBufferSize((int)rate);
            right.SetBufferSize((int)rate);
            for (int i = 0; i < rate; i++)
                left.Samples[i] = right.Samples[i] = 0.5 * Math.Sin(2 * Math.PI * 440 * i / rate);
            file.Record(left, right, 0, 0, (int)rate);
            file.FinishRecord();
            return stream.ToArray();
        }
    }
}
