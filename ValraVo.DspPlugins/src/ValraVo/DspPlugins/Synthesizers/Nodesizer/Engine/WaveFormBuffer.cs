using System;

namespace ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine
{
    /// <summary>
    /// The samples an output holds: a buffer of audio, one cycle of a waveform, or the note marks
    /// of MIDI. It never is empty, so a reader of its first samples always finds some.
    /// </summary>
    public class WaveFormBuffer
    {
        public WaveFormBuffer()
        {
            Buffer = new double[1];
        }

        public double[] Buffer { get; private set; }

        public int Length
        {
            get { return Buffer.Length; }
        }

        public double this[int index]
        {
            get { return Buffer[index]; }
            set { Buffer[index] = value; }
        }

        /// <summary>
        /// Gives the buffer the length (at least one sample), cleared when the length changes.
        /// </summary>
        public void Setup(int length)
        {
            length = Math.Max(1, length);
            if (Buffer.Length != length)
            {
                Buffer = new double[length];
            }
        }

        public void Clear()
        {
            Array.Clear(Buffer, 0, Buffer.Length);
        }
    }
}
