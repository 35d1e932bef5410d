/*
 * Writes a parameter value of type T.
 */
namespace SoundEngine3.DspPlugins.Meta
{
    public delegate void ParameterSetDirectValue<T>(T value);
}
