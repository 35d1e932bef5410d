/*
 * Reads a parameter value as a double from a native parameter at an index.
 */
namespace SoundEngine3.DspPlugins.Meta
{
    public delegate double ParameterGetValue<TNativeParameter>(TNativeParameter nativeParameter, int index);
}
