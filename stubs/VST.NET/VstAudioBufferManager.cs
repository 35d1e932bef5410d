// Stand-in for VST.NET's audio buffers (not served): channels of samples in unmanaged memory, so a
// plug-in (and the host) can reach them by pointer; a manager owns the memory of its channels.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Jacobi.Vst.Core
{
    /// <summary>
    /// Allocates count channels of size samples, zeroed; Dispose frees them.
    /// </summary>
    public unsafe class VstAudioBufferManager : IEnumerable<VstAudioBuffer>, IDisposable
    {
        private IntPtr mMemory;
        private readonly List<VstAudioBuffer> mBuffers = new List<VstAudioBuffer>();

        public VstAudioBufferManager(int count, int size)
        {
            mMemory = Marshal.AllocHGlobal(Math.Max(1, count * size) * sizeof(float));
            float* memory = (float*)mMemory;
            for (int i = 0; i < count * size; i++)
                memory[i] = 0;
            for (int i = 0; i < count; i++)
                mBuffers.Add(new VstAudioBuffer(memory + i * size, size));
        }

        public IEnumerator<VstAudioBuffer> GetEnumerator() { return mBuffers.GetEnumerator(); }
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
