/*
 * Feedback delay effect that reads the circular Buffer at a fractional position DelayTime samples
 * behind the write index Counter, using four-point cubic interpolation. It then writes the input
 * plus the interpolated value times Feedback at Counter, and advances Counter, wrapping at
 * BufferLength. The output carries only the delayed signal scaled by Output, with no dry input
 * mixed in. Buffer is always allocated at BuffMax, and BufferLength chooses how much of it is in
 * use. Reset clears the samples but leaves Counter where it is.
 */
using System;
namespace SoundEngine3.AudioProcessing.Filters
{
    public class FilterFlanger : IFilter
    {
        private const int BuffMax = 1024;
        /// <summary>
        /// Flanger delay amount. Values 0.1-40.0
        /// </summary>
        public double DelayTime;
        /// <summary>
        /// Feedback level (-1.0..1.0)
        /// </summary>
        public double Feedback;
        /// <summary>
        /// Output level of the delayed signal.
        /// </summary>
        public double Output;
        /// <summary>
        /// Buffer length
        /// </summary>
        public int BufferLength;
        /// <summary>
        /// buffer counter
        /// </summary>
        public int Counter;
        /// <summary>
        /// Buffer
        /// </summary>
        public double[] Buffer;
        /// <summary>
        /// The requested length is capped at BuffMax, but unlike SetBufferLength no lower bound of
        /// 64 is applied here.
        /// </summary>
        public FilterFlanger(int buffer)
        {
            if (buffer > BuffMax)
            {
                buffer = BuffMax;
            }
            Counter = 0;
            Buffer = new double[BuffMax];
            BufferLength = buffer;
        }
        /// <summary>
        /// Set buffer length
        /// </summary>
        /// <param name="length"></param>
        public void SetBufferLength(int length)
        {
            if (length < 64)
            {
                length = 64;
            }
            if (length > BuffMax)
            {
                length = BuffMax;
            }
            BufferLength = length;
            // Clears the slots beyond the active length so that raising the length later does not
            // read stale samples.
            for (int i = BufferLength; i < BuffMax; i++)
                Buffer[i] = 0.0;
        }

        public void Reset()
        {
            Array.Clear(Buffer, 0, Buffer.Length);
        }

        public void Process(double[] input, double[] output)
        {
            for (int x = 0; x < input.Length; x++)
            {
                int p1,p2,p3,p4;

                double dtemp;
                double d0, d1, d2, d3;
                double h1, h2, h3, h4;
                int sampleDelay;
                double sampleFactor;

                // Example: Counter 10, DelayTime 25.5, BufferLength 512 gives -15.5, which wraps
                // to 496.5, so sampleDelay is 496, sampleFactor is 0.5, and the points read are
                // 495 to 498.
                dtemp = Counter - DelayTime;
                if (dtemp < 0.0) dtemp = BufferLength + dtemp;

                // cubic interpolator
                sampleDelay = (int)Math.Floor(dtemp);
                sampleFactor = dtemp - sampleDelay;
                p1 = sampleDelay - 1;
                p2 = sampleDelay;
                p3 = sampleDelay + 1;
                p4 = sampleDelay + 2;
                // The neighbouring read points wrap around the ends of the active region, not the
                // full BuffMax array.
                if (p1 < 0) p1 = BufferLength - 1;
                if (p3 >= BufferLength) p3 = 0;
                if (p4 >= BufferLength) p4 = 0;

                d1 = Buffer[p2];
                d0 = Buffer[p1];
                d2 = Buffer[p3];
                d3 = Buffer[p4];
                h1 = d1;
                // With these coefficients, a factor of 0 yields d1 and a factor of 1 yields d2, so
                // the curve passes through the two middle points.
                h2 = 0.5 * (d2 - d0);
                h3 = d0 - 2.5 * d1 + 2.0 * d2 - 0.5 * d3;
            
                h4 = 0.5 * (d3 - d0) + 1.5 * (d1 - d2);
                dtemp = ((h4 * sampleFactor + h3) * sampleFactor + h2) * sampleFactor + h1;
                //end of cubic interpolator

                Buffer[Counter] = input[x] + dtemp * Feedback;

                if ((++Counter) >= BufferLength) Counter = 0;
                
                output[x] = dtemp * Output;
            }
        }
    }
}
