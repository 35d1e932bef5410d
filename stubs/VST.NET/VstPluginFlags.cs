// Stand-in for VST.NET's plug-in description types (not served).
using System;

namespace Jacobi.Vst.Core
{
    [Flags]
    public enum VstPluginFlags
    {
        None = 0,
        CanDoubleReplacing = 4096
    }
}
