using System;
using SoundEngine3.AudioProcessing;
using SoundEngine3.DspPlugins;
using RaltaTo.Core;
using ValraVo.DspPlugins.Synthesizers.Nodesizer;
using ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine;

namespace ValraVo.DspPlugins.Effects
{
    /// <summary>
    /// The modular synthesizer as an insert effect: the channel's audio comes in through the In
    /// module, runs through the patch and leaves through Out. A new patch passes the audio on.
    /// </summary>
    public class ModulizerEffect : BaseModulizer
    {
        public ModulizerEffect(RaltaToContext coreContext, DspPluginInfo dspPlugin)
            : base(coreContext, dspPlugin, ModuleManager.ModulizerType.Effect)
        {
        }

        protected override void CreateDefaultBuilder()
        {
            mModuleManager.Out.Left.FromOutput = mModuleManager.AudioInput.Left;
            mModuleManager.Out.Right.FromOutput = mModuleManager.AudioInput.Right;

            mModuleManager.AudioInput.GuiPosition.X = (5 * 20);
            mModuleManager.AudioInput.GuiPosition.Y = 5;
            mModuleManager.AudioInput.GuiPosition.Width = 100;
            mModuleManager.AudioInput.GuiPosition.Height = 1;

            mModuleManager.MidiInput.GuiPosition.X = (5 * 20);
            mModuleManager.MidiInput.GuiPosition.Y = 6.3;
            mModuleManager.MidiInput.GuiPosition.Width = 100;
            mModuleManager.MidiInput.GuiPosition.Height = 1;

            mModuleManager.Out.GuiPosition.X = (25 * 20);
            mModuleManager.Out.GuiPosition.Y = 5;
            mModuleManager.Out.GuiPosition.Width = 100;
            mModuleManager.Out.GuiPosition.Height = 1;
        }

        protected override void OnUnpacked()
        {
        }

        /// <summary>
        /// Left and right of the input (the left twice when it is mono) go through the patch into
        /// the output.
        /// </summary>
        public override void Process(BaseAudioBuffer input, BaseAudioBuffer output)
        {
            double[] left = input.Channels[0].Samples;
            double[] right = input.Channels[input.Channels.Length > 1 ? 1 : 0].Samples;
            double[] inLeft = mModuleManager.AudioInput.ProcessedLeft;
            double[] inRight = mModuleManager.AudioInput.ProcessedRight;
            Array.Copy(left, inLeft, Math.Min(left.Length, inLeft.Length));
            Array.Copy(right, inRight, Math.Min(right.Length, inRight.Length));

            mModuleManager.InterateProcess();

            double[] outLeft = mModuleManager.Out.ProcessedLeft;
            double[] outRight = mModuleManager.Out.ProcessedRight;
            for (int c = 0; c < output.Channels.Length; c++)
            {
                double[] from = c == 0 ? outLeft : outRight;
                double[] to = output.Channels[c].Samples;
                Array.Copy(from, to, Math.Min(from.Length, to.Length));
            }
        }
    }
}
