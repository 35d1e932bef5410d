// Stand-in for VST.NET's audio buffers (not served): channels of samples in unmanaged memory, so a
// plug-in (and the host) can reach them by pointer; a manager owns the memory of its channels.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Jacobi.Vst.Core
{
    public unsafe class VstAudioBuffer : IDirectBufferAccess32
    {
        internal VstAudioBuffer(float* buffer, int sampleCount)
        {
            Buffer = buffer;
            SampleCount = sampleCount;
        }

        public float* Buffer { get; private set; }
        public int SampleCount { get; private set; }

        public float this[int index]
        {
            get { return Buffer[index]; }
            set { Buffer[index] = value; }
        }
    }
}
