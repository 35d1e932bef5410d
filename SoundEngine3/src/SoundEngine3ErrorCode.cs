/*
 * Error codes for sound engine operations, where None means no error.
 */
namespace SoundEngine3
{
    public enum SoundEngine3ErrorCode
    {
        None,
        NoAvailableSoundDevice,
        FindMixerChannelWrongType,
        ConfigIDMixerChannelWrongType,
        DspAlreadyInUse,
        DspAlreadyDeleted,
    }
}
