/*
 * Three play states a permanent pattern can report, including an idle one.
 */
namespace ValraVo.ApplicationInterface
{
    public enum PermanentPatternStatus
    {
        Stopped,
        Playing,
        Idle
    }
}
