// Stand-in for VST.NET's plug-in description types (not served).
using System;

namespace Jacobi.Vst.Core
{
    /// <summary>
    /// The properties of a parameter; the flag names are those the sound engine's parameters use.
    /// </summary>
    public enum VstParameterPropertiesFlags
    {
        ParameterIsSwitch,
        ParameterUsesIntegerMinMax,
        ParameterUsesFloatStep,
        ParameterUsesIntStep,
        ParameterSupportsDisplayIndex,
        ParameterSupportsDisplayCategory,
        ParameterCanRamp
    }
}
