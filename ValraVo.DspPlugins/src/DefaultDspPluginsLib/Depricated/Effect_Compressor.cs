/*
 * Feed-forward compressor for one stereo block. For each sample it measures the RMS of a mono mix
 * over a window placed lookahead samples ahead. It smooths that RMS into an envelope and turns the
 * envelope into a gain applied to both channels. The envelope lives in data.env and is written
 * back through ref, so it carries over between blocks.
 */
using System;

namespace DefaultDspPluginsLib.Depricated
{
    public static class Effect_Compressor
    {
        public static void Process(ref global::DefaultDspPlugins.Effects.Compressor.CompressorData data,
                            double[] wav_in_left,
                            double[] wav_in_right,
                            double[] wav_out_left,
                            double[] wav_out_right
                        )
        {
            // Block length comes from the left input; the other three buffers must be at least
            // this long.
            int buffer_Length = wav_in_left.Length;
            double threshold = data.threshold;
            double slope = data.slope;
            int rate = data.sr;
            double attackTimeLookahead = data.tla;
            double attackTimeWindow = data.twnd;
            double attackTime = data.tatt;
            double releaseTime = data.trel;
            // Threshold and slope are given in percent, the times in milliseconds.
            threshold *= 0.01;
            slope *= 0.01;
            attackTimeLookahead *= 0.001;
            attackTimeWindow *= 0.001;
            attackTime *= 0.001;
            releaseTime *= 0.001;

            // One-pole smoothing coefficient: at 44100 Hz and 10 ms, exp(-1/441) is about 0.9977.
            // A zero time gives 0, so the envelope follows the RMS at once.
            double a = (attackTime == 0f) ? 0f : Math.Exp(-1f / (rate * attackTime));
            double r = (releaseTime == 0f) ? 0f : Math.Exp(-1f / (rate * releaseTime));

            int na = (int)(rate * attackTimeLookahead);
            int nw = (int)(rate * attackTimeWindow);

            double inGain = data.inputGain;
            double outGain = data.outputGain;

            for (int j = 0; j < buffer_Length; j++)
            {
                double x2 = 0; //sum square of sample values

                //WINDOW 
                for (int i = 0; i < nw; ++i)
                {
                    int index = j + i + na;
                    double v;
                    // Window samples past the end of this block count as zero but still take part
                    // in the division by nw.
                    if (index < buffer_Length)
                        v = 0.5 * wav_in_left[index] * inGain + 0.5 * wav_in_right[index] * inGain;
                    else
                        v = 0;
                    x2 += v * v;
                }

                //AVERAGE
                double rms = Math.Sqrt(x2 / nw); //root mean sqaure(i.e average signal value)

                //COMPUTE GAIN
                double c = (rms > data.env) ? a : r;
                data.env = (1.0 - c) * rms + c * data.env;
                double e = 1;
                if (data.env > threshold)
                {
                    // Gain falls linearly above the threshold. Threshold 50 and slope 50 become
                    // 0.5 each, so an envelope of 0.7 gives 1 - 0.2*0.5 = 0.9.
                    e -= (data.env - threshold) * slope;
                }

                //PROCESSING STAGE
                wav_out_left[j] = wav_in_left[j] * inGain * e * outGain;
                wav_out_right[j] = wav_in_right[j] * inGain * e * outGain;
            }
        }
    }
}
