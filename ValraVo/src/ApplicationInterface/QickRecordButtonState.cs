/*
 * States of the quick record button, including a disabled state while on standby.
 */
namespace ValraVo.ApplicationInterface
{
    public enum QickRecordButtonState
    {
        Recording,
        Standby,
        DisabledAndStandby
    }
}
