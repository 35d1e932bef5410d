/*
 * Reads a parameter value of type T, taking no arguments.
 */
namespace SoundEngine3.DspPlugins.Meta
{
    public delegate T ParameterGetDirectValue<T>();
}
