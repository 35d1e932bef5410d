/*
 * Empty GuiDspPlugin subclass whose behaviour all comes from its base class.
 */
namespace ValraVo.DspPlugins.Synthesizers
{
    public class AudioSampleUI : GuiDspPlugin
    {
    }
}
