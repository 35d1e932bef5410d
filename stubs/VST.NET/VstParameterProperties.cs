// Stand-in for VST.NET's plug-in description types (not served).
using System;

namespace Jacobi.Vst.Core
{
    public class VstParameterProperties
    {
        public short Category { get; set; }
        public string CategoryLabel { get; set; }
        public short DisplayIndex { get; set; }
        public VstParameterPropertiesFlags Flags { get; set; }
        public string Label { get; set; }
        public float LargeStepFloat { get; set; }
        public int LargeStepInteger { get; set; }
        public int MaxInteger { get; set; }
        public int MinInteger { get; set; }
        public short ParameterCountInCategory { get; set; }
        public string ShortLabel { get; set; }
        public float SmallStepFloat { get; set; }
        public float StepFloat { get; set; }
        public int StepInteger { get; set; }
    }
}
