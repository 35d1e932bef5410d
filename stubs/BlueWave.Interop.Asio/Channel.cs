// Stand-in for BlueWave.Interop.Asio's driver host (not served): lists no installed driver;
// SelectDriver refuses, as no driver can be loaded here.
using System;

namespace BlueWave.Interop.Asio
{
    /// <summary>
    /// One channel's buffer of samples.
    /// </summary>
    public class Channel
    {
        private readonly float[] mSamples;

        public Channel(string name, int bufferSize)
        {
            Name = name;
            mSamples = new float[bufferSize];
        }

        public string Name { get; private set; }
        public int BufferSize { get { return mSamples.Length; } }

        public float this[int index]
        {
            get { return mSamples[index]; }
            set { mSamples[index] = value; }
        }
    }
}
