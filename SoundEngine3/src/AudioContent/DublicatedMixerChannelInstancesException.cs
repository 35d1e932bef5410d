/*
 * Exception for a mixer channel that was added twice; its message starts with the channel's Name.
 */
using SoundEngine3.DspPlugins;

namespace SoundEngine3.AudioContent
{
    class DublicatedMixerChannelInstancesException: System.Exception
    {
        public DublicatedMixerChannelInstancesException(MixerChannel channel)
            : base(channel.Name + " has been added twice.")
        {
        }
    }
}
