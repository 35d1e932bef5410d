// Stand-in for VST.NET's audio buffers (not served): channels of samples in unmanaged memory, so a
// plug-in (and the host) can reach them by pointer; a manager owns the memory of its channels.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Jacobi.Vst.Core
{
    public unsafe interface IDirectBufferAccess64
    {
        double* Buffer { get; }
        int SampleCount { get; }
    }
}
