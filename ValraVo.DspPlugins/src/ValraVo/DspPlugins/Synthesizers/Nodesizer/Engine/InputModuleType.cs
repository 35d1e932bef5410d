/*
 * Two input module modes: input buffer plus direct access, or direct only.
 */
namespace ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine
{
    public enum InputModuleType
    {
        InputBufferAndDirect,
        OnlyDirect,
    }
}
