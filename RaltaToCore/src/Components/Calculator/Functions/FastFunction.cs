/*
 * Holds one internal constant, RESOLUTION, set to 100.
 */
namespace RaltaTo.Core.Components.Calculator.Functions
{
    static class FastFunction
    {
        public const double RESOLUTION = 100;
    }
}
