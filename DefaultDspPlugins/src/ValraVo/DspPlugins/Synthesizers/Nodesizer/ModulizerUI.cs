/*
 * Concrete modulizer UI that adds no members and inherits all its behaviour from BaseModulizerUI.
 */
using RaltaTo;
using static ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.ModuleManager;
using ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.GUI;
using ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.Modules;
using SoundEngine3;

namespace ValraVo.DspPlugins.Synthesizers.Nodesizer
{
    public class ModulizerUI : BaseModulizerUI
    {
        /// <summary>
        /// Forwards the context and type unchanged to the base constructor.
        /// </summary>
        public ModulizerUI(SoundEngineContext application, ModulizerType type) : base(application, type)
        {
        }
    }
}
