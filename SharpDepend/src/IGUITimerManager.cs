/*
 * Creates GUI timers; the name is optional and defaults to null.
 */
namespace SharpDepend
{
    public interface IGUITimerManager
    {
        IGuiTimer CreateTimer(string timerName = null);
    }
}
