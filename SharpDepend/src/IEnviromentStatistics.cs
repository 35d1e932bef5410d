/*
 * Read-only facts about the device, its processors and the running app's memory.
 */
namespace SharpDepend
{
    public interface IEnviromentStatistics
    {
        long AppMemoryUsed { get; }
        long TotalMemory { get; }
        int CPUSpeed { get; }
        int CPUProcessors { get; }
        string Device { get; }
        double ScaleFactor { get; }
    }
}
