// Stand-in for VST.NET's audio buffers (not served): channels of samples in unmanaged memory, so a
// plug-in (and the host) can reach them by pointer; a manager owns the memory of its channels.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Jacobi.Vst.Core
{
    public unsafe class VstAudioPrecisionBufferManager : IEnumerable<VstAudioPrecisionBuffer>, IDisposable
    {
        private IntPtr mMemory;
        private readonly List<VstAudioPrecisionBuffer> mBuffers = new List<VstAudioPrecisionBuffer>();

        public VstAudioPrecisionBufferManager(int count, int size)
        {
            mMemory = Marshal.AllocHGlobal(Math.Max(1, count * size) * sizeof(double));
            double* memory = (double*)mMemory;
            for (int i = 0; i < count * size; i++)
                memory[i] = 0;
            for (int i = 0; i < count; i++)
                mBuffers.Add(new VstAudioPrecisionBuffer(memory + i * size, size));
        }

        public IEnumerator<VstAudioPrecisionBuffer> GetEnumerator() { return mBuffers.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

        public void Dispose()
        {
            mBuffers.Clear();
            if (mMemory != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(mMemory);
                mMemory = IntPtr.Zero;
            }
        }
    }
}
