/*
 * Registers a UI for ModulizerEffect: the info object pairs the effect type with ModulizerUIv2,
 * and CreateDspUI builds that editor from the host's sound engine context.
 */
using RaltaTo.Core;
using RaltaTo.DspPlugins;
using ValraVo.DspPlugins.Effects;
using ValraVo.DspPlugins.Synthesizers.Nodesizer;
using static ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.ModuleManager;
using SoundEngine3.DspPlugins;

namespace DefaultDspPlugins.UI.Effects
{
	public class ModulizerEffectUIDescription : IDspUIPlugin
	{
		public SoundEngine3.DspPlugins.IDspUIPluginInfo GetDspUIPluginInfo()
		{
			// Only types are named here; the editor itself is built in CreateDspUI.
			return new
				DspUIPluginInfo<
					ModulizerEffect,
					ModulizerUIv2
				>();
		}

		public BaseDspUIPluginAdapter CreateDspUI(RaltaToContext context, BaseDspPluginInstance dsp)
		{
			// Builds the editor in effect mode. The dsp argument is not passed to it.
			return new ModulizerUIv2(context.SoundEngine.SoundEngineContext, ModulizerType.Effect);
		}
	}
}
