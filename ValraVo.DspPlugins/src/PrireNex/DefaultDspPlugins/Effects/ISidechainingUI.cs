/*
 * Callback surface of the sidechaining effect's editor: whenever the effect recomputes its
 * settings, it calls Update and then RequestRender on the attached view.
 */
using SoundEngine3.AudioContent;
using SoundEngine3.DspPlugins.Meta;
using DefaultDspPluginsLib.Depricated;
using SoundEngine3.AudioProcessing.Generators;
using RaltaTo.Core.Utils;
using RaltaTo.Core.DspPlugins;
using SoundEngine3.DspPlugins;
using SoundEngine3.AudioProcessing;
using SoundEngine3.MIDI.Meta;
using DefaultDspPluginsLib;

namespace PrireNex.DefaultDspPlugins.Effects
{
    public partial interface ISidechainingUI
    {
        void Update();
        void RequestRender();
    }
}
