/*
 * Callback signature for connection changes, passing the output and the input it connects to.
 */
namespace ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine
{
    public delegate void ModuleConnectedChangedHandler( ModuleOutput output, ModuleInput input );
}
