// Stand-in for VST.NET's plug-in description types (not served).
using System;

namespace Jacobi.Vst.Core
{
    public enum VstProcessPrecision
    {
        Process32,
        Process64
    }
}
