/*
 * Contract for objects that accept extra parameters, each one described by a ParameterProperties.
 */
using SoundEngine3.DspPlugins.Meta;

namespace RaltaTo.Core.DspHost
{
    public interface IDummyDsp
    {
        void AddDummyParameter(ParameterProperties parameter);
    }
}
