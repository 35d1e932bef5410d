/*
 * Draws an envelope's output as a polyline. It runs the envelope manager over successive buffers
 * and plots every hundredth output sample across the given bounds. SetBufferSize must be called
 * first: it allocates the input buffer, filled with ones, and the output buffer that Process
 * writes into. Render holds the sound engine lock while it moves the envelope's CurrentPosition,
 * and it restores the position afterwards so rendering leaves playback state as it was.
 */
namespace ValraVo.DspPlugins.Classes
{
    using SharpDepend;
    using SharpDepend.Classes;
    using SharpDepend.Datatypes;
    using SoundEngine3;
    using SoundEngine3.AudioProcessing;
    using SoundEngine3.AudioProcessing.Generators;
    using SoundEngine3.DspPlugins;
    using System.Diagnostics.CodeAnalysis;
    using ValraVo.Graphics.GUI;

    public class EnvelopeVisualizer
    {
        public Color LineColor { get; set; }
        
        private EnvelopeManager2 mEnvelopeManager;
        private SoundEngineContext mSoundEngine;
        private double[] mDisplay, mDisplayOut;

        public EnvelopeVisualizer(EnvelopeManager2 manager, SoundEngineContext soundEngine, BasicGuiManager gui)
        {
            mEnvelopeManager = manager;
            mSoundEngine = soundEngine;
        }

        public void Render(IGraphicsDevice device, Vector4 bound)
        {
            Render(device, Vector2.Zero, bound);
        }
        public Vector2 Render(IGraphicsDevice device, Vector2 startLine, Vector4 bound)
        {
            lock (SoundEngine.SoundLocker)
            {
                // Render envelope
                int renderCount = (int)(bound.Width / mEnvelopeManager.EndPosition) + 1;
                int bufferSize = mSoundEngine.BufferSize;
                double sampleToWidthRatio = 0.05;
                int renderStep = 100;

                // This replaces the 0.05 starting value with pixels per sample. For example, a
                // width of 400 and an EndPosition of 2000 give 0.2.
                sampleToWidthRatio = bound.Width / mEnvelopeManager.EndPosition;

                double oldCurrentPosition = mEnvelopeManager.CurrentPosition;

                for (int i = 0; i < renderCount; i++)
                {
                    // Each pass starts the envelope one buffer further along, so pass i covers
                    // samples from bufferSize·i onward.
                    mEnvelopeManager.CurrentPosition = bufferSize * i;
                    mEnvelopeManager.Process(mDisplay, mDisplayOut);

                    int count = (int)mEnvelopeManager.EndPosition;
                    // Render
                    for (int j = 0; j < count; j += renderStep)
                    {
                        double x = (bufferSize * i + j) * sampleToWidthRatio;
                        // The output is flipped so that 1 maps to the top of the bounds and 0 to
                        // the bottom.
                        double y = bound.Height - mDisplayOut[j] * bound.Height;

                        // Each segment starts at the previous point, so the first one starts at
                        // startLine. Returning the last point lets a caller continue the same line
                        // in a later call.
                        device.DrawLine(new Vector2(startLine.X, startLine.Y), new Vector2(bound.X1 + x, bound.Y1 + y), LineColor);
                        startLine.X = bound.X1 + x;
                        startLine.Y = bound.Y1 + y;
                    }
                }

                mEnvelopeManager.CurrentPosition = oldCurrentPosition;

                return startLine;

            }
        }

        /// <summary>
        /// Must run before Render, which passes both arrays to Process and reads mDisplayOut at
        /// indices up to EndPosition.
        /// </summary>
        public void SetBufferSize(int preferred)
        {
            // Update render buffer
            mDisplay = new double[preferred];
            PeformanceHelper.MemSet(mDisplay, 0, preferred, 1d);
            mDisplayOut = new double[preferred];
        }
    }
}
