// Stand-in for VST.NET's plug-in description types (not served).
using System;

namespace Jacobi.Vst.Core
{
    public class VstPluginInfo
    {
        public int ProgramCount { get; set; }
        public int ParameterCount { get; set; }
        public VstPluginFlags Flags { get; set; }
    }
}
