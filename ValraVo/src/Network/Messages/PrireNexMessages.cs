/*
 * Network message type ids, numbered explicitly from 700 to 712 in declaration order.
 */
namespace ValraVo.Network.Messages
{
    public enum PrireNexMessages
    {
        /// <summary>
        /// Each value is explicit, so reordering members keeps their numbers, and a member appended
        /// without a value continues at 713.
        /// </summary>
        ReferenceMessage            = 700,
        PatternMessage              = 701,
        TrackMessage                = 702,
        NoteMessage                 = 703,
        SongFormatMessage           = 704,
        ParameterMessage            = 705,
        RequestResultMessage        = 706,
        UserMessage                 = 707,
        UserTextMessage             = 708,
        NotifyMessage               = 709,
        MixerChannelMessage         = 710,
        EffectMessage               = 711,
        RemoteDspInfoMessage        = 712,
    }
}
