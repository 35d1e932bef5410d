/*
 * Contract that turns an input value into a processed animation value.
 */
namespace SharpDepend.Classes
{
    public interface IAnimation
    {
        double Process(double value);
    }
}
