/*
 * A stopwatch whose elapsed time is counted in ticks as a double.
 */
namespace SharpDepend
{
    public interface IStopwatch
    {
        double ElapsedTicks { get; }
        void Start();
        void Stop();
    }
}
