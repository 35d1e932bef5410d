/*
 * Holds one app-wide static Pool of ZMixerChannelEffect controls.
 */
using SoundEngine3.DataTypes;

using RaltaTo.Controls.Sub;

namespace RaltaTo.Classes
{
    static class XamarinObjectPools
    {
        public static Pool<ZMixerChannelEffect> ZMixerChannelEffects = new Pool<ZMixerChannelEffect>();

    }
}
