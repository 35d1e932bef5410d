using SoundEngine3.DataTypes;

using Raltato.Controls.Sub;

namespace Raltato.Classes
{
    static class XamarinObjectPools
    {
        /// <summary>
        /// Shared pool of mixer channel effect controls.
        /// </summary>
        public static Pool<ZMixerChannelEffect> ZMixerChannelEffects = new Pool<ZMixerChannelEffect>();

    }
}
