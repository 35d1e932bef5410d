/*
 * Contract for a module that contains other modules. It exposes its ports and child modules as
 * read-only collections and holds a settable parent reference. Children are changed only through
 * the add and remove methods.
 */
using System.Collections.ObjectModel;
using SharpDepend.Storage;
using SoundEngine3;
using SoundEngine3.DspPlugins;
using SoundEngine3.DspPlugins.Meta;

namespace ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.Modules.Container
{
    public interface IModuleContainer
    {
        ReadOnlyCollection<ModuleInput> Inputs { get; }
        ReadOnlyCollection<ModuleOutput> Outputs { get; }
        ReadOnlyCollection<BaseModule> SubModules { get; }

        BaseModule ParentModule { get; set; }

        void AddSubModule( BaseModule module );
        void RemoveSubModule( BaseModule module );
    }
}
