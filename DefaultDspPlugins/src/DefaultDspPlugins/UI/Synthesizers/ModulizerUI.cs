/*
 * Registers the Modulizer processor and builds its editor. CreateDspUI ignores the processor
 * instance and constructs a ModulizerUIv2 from the sound engine context in synthesizer mode, even
 * though the registered UI type is ModulizerUI. NodesizerUIDescription inherits everything, so the
 * older name gives the same registration.
 */
using System;
using ValraVo.DspPlugins;
using ValraVo.DspPlugins.Synthesizers.Nodesizer;
using ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine;
using static ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.ModuleManager;
using ValraVo.Graphics.Components;
using RaltaTo.DspPlugins;
using SoundEngine3.DspPlugins;
using RaltaTo.Core;

namespace DefaultDspPlugins.UI.Synthesizers
{
    public class ModulizerUIDescription : IDspUIPlugin
    {
        public IDspUIPluginInfo GetDspUIPluginInfo()
        {
            return new DspUIPluginInfo<Modulizer, ModulizerUI>();
        }

        public BaseDspUIPluginAdapter CreateDspUI(RaltaToContext context, BaseDspPluginInstance dsp) 
        {
            ModulizerUIv2 ui = new ModulizerUIv2(context.SoundEngine.SoundEngineContext, ModulizerType.Synthesizer);
            return ui;
        }
    }

    [Obsolete]
    public class NodesizerUIDescription : ModulizerUIDescription //Backwards compatibility
    {

    }
}
