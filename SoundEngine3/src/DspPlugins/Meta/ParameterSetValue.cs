/*
 * Writes a double to a native parameter at an index and passes along the sending
 * ParameterProperties.
 */
namespace SoundEngine3.DspPlugins.Meta
{
    public delegate void ParameterSetValue<TNativeParameter>(TNativeParameter nativeParameter, ParameterProperties sender, int index, double value);
}
