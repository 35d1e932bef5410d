/*
 * Callbacks the modular synth engine makes to its UI when modules are added or removed or the
 * graph is rebuilt, and for saving and loading custom UI data.
 */
using SharpDepend.Storage;
using ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine;
using ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.Modules.Container;

namespace ValraVo.DspPlugins.Synthesizers.Nodesizer
{
    public interface IModulizerUI
    {
        void OnAddedModule( BaseModule module );
        void OnRemovedModule( BaseModule module );
        void RebuildSynthGraph( IModuleContainer moduleContainer );
        void SetCustomData( CustomNode custom );
        void GetCustomData( CustomNode customData );
    }
}
