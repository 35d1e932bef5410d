/*
 * Hands out the environment's statistics object through a single property.
 */
namespace SharpDepend
{
    public interface IEnviromentStatisticsManager
    {
        IEnviromentStatistics EnviromentStatistics { get; }
    }
}
