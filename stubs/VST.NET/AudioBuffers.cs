// Stand-in for VST.NET's audio buffers (not served): channels of samples in unmanaged memory, so a
// plug-in (and the host) can reach them by pointer; a manager owns the memory of its channels.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Jacobi.Vst.Core
{
    public unsafe interface IDirectBufferAccess32
    {
        float* Buffer { get; }
        int SampleCount { get; }
    }

    public unsafe interface IDirectBufferAccess64
    {
        double* Buffer { get; }
        int SampleCount { get; }
    }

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

    public unsafe class VstAudioPrecisionBuffer : IDirectBufferAccess64
    {
        internal VstAudioPrecisionBuffer(double* buffer, int sampleCount)
        {
            Buffer = buffer;
            SampleCount = sampleCount;
        }

        public double* Buffer { get; private set; }
        public int SampleCount { get; private set; }

        public double this[int index]
        {
            get { return Buffer[index]; }
            set { Buffer[index] = value; }
        }
    }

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
