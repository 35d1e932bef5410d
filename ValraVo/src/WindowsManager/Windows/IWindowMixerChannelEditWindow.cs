/*
 * Mixer channel editor that holds a channel and is told when its effects are added, removed, given
 * a new index or cleared.
 */
using SoundEngine3.AudioContent;
using SoundEngine3.DspPlugins;

namespace ValraVo.WindowsManager.Windows
{
    public interface IWindowMixerChannelEditWindow : IWindowContent
    {
        MixerChannel MixerChannel { get; set; }
        void OnEffectAdded(BaseDspPluginInstance effect);
        void OnEffectIndexChanged(BaseDspPluginInstance effect);
        void OnEffectRemoved(BaseDspPluginInstance effect);
        void OnClearEffects();
    }
}
