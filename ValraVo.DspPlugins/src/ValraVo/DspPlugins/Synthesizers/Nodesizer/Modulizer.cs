/*
 * Sets up the synthesizer variant of the node-based plugin and its default patch. The MIDI input
 * drives an oscillator's pitch and run/idle inputs, a basic-waveform module supplies its waveform,
 * and the oscillator output feeds both the left and right outputs. The remaining lines lay out the
 * four nodes for the editor.
 */
using SoundEngine3.DspPlugins;
using RaltaTo.Core;
using ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine;
using ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.Modules.HighLevel;
using ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.Waveforms;

namespace ValraVo.DspPlugins.Synthesizers.Nodesizer
{
    public class Modulizer : BaseModulizer
    {
        public Modulizer(RaltaToContext coreContext, DspPluginInfo dspPlugin)
            : base(coreContext, dspPlugin, ModuleManager.ModulizerType.Synthesizer)
        {

        }

        protected override void CreateDefaultBuilder()
        {
            OscilatorModule oscilator = new OscilatorModule(mModuleManager);
            mModuleManager.AddSubModule(oscilator);

            BasicWaveformsModule waveform = new BasicWaveformsModule(mModuleManager);
            mModuleManager.AddSubModule(waveform);

            // Both oscillator inputs read the same MIDI output.
            oscilator.InPitch.FromOutput = mModuleManager.MidiInput.MidiOut;
            oscilator.InRunAndIdle.FromOutput = mModuleManager.MidiInput.MidiOut;

            oscilator.InWaveform.FromOutput = waveform.OutWaveform;

            // Left and right take the same oscillator output, so the default patch is mono on both
            // channels.
            mModuleManager.Out.Left.FromOutput = oscilator.Output;
            mModuleManager.Out.Right.FromOutput = oscilator.Output;


            // X values are multiples of 20: 100 for the MIDI input and waveform module, 300 for
            // the oscillator and 500 for the output, giving columns 200 apart. The waveform module
            // sits in the first column just below the MIDI input, at Y 6.3.
            mModuleManager.MidiInput.GuiPosition.X = (5 * 20);
            mModuleManager.MidiInput.GuiPosition.Y = 5;
            mModuleManager.MidiInput.GuiPosition.Width = 100;
            mModuleManager.MidiInput.GuiPosition.Height = 1;

            oscilator.GuiPosition.X = (15 * 20);
            oscilator.GuiPosition.Y = 5;
            oscilator.GuiPosition.Width = 100;
            oscilator.GuiPosition.Height = 1;

            waveform.GuiPosition.X = (5 * 20);
            waveform.GuiPosition.Y = 6.3;
            waveform.GuiPosition.Width = 100;
            waveform.GuiPosition.Height = 1;

            mModuleManager.Out.GuiPosition.X = (25 * 20);
            mModuleManager.Out.GuiPosition.Y = 5;
            mModuleManager.Out.GuiPosition.Width = 100;
            mModuleManager.Out.GuiPosition.Height = 1;
        }

        protected override void OnUnpacked()
        {
        }
    }
}
