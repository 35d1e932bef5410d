/*
 * Parameter property kinds. Values run from 0 to 9 in order, with no Flags attribute, so each
 * value names a single property.
 */
namespace SoundEngine3.DspPlugins.Meta
{
    public enum ParameterPropertiesFlags
    {
        ParameterIsSwitch,
        ParameterUsesIntegerMinMax,
        ParameterUsesFloatStep,
        ParameterUsesIntStep,
        ParameterSupportsDisplayIndex,
        ParameterSupportsDisplayCategory,
        ParameterCanRamp,
        ContentFileType,
        StringValue,
        SampleLength,
    }
}
