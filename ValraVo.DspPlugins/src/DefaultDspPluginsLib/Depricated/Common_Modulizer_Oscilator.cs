/*
 * Renders one oscillator voice by stepping a fractional read position, currentSample, through
 * waveformBuffer once per output sample. The caller keeps currentSample between calls. A nonzero
 * entry in mCurrentSampleRestartAt restarts the position at that sample and is then cleared, so
 * each restart request fires once. Frequency comes from pitch plus tune when pitch is given,
 * otherwise from frequency with optional tune.
 */
using SoundEngine3;

namespace DefaultDspPluginsLib.Depricated
{
    public static class Common_Modulizer_Oscilator
    {
        public static void Process
            (
                int length,
                int waveformBufferLength, 
                ref double currentSample, 
                double[] pitch, 
                double[] frequency, 
                double[] volyme, 
                double[] tune, 
                double[] waveformBuffer, 
                double[] outputBuffer, 
                double[] runAndIdleAmp,
                double[] mCurrentSampleRestartAt,
                double sampleRate
            )
        {
            double sampleRateMult = 1 / (double)waveformBufferLength;
            bool hasPitch = pitch != null;
            double sr92 = sampleRate * 92.5;
            double sr22 = sampleRate * 22.0;
            for (int i = 0; i < length; i++)
            {
                if (mCurrentSampleRestartAt[i] != 0)
                {
                    currentSample = 0;
                    mCurrentSampleRestartAt[i] = 0;
                }
                double freq;
                if (hasPitch)
                {
                    freq = SoundMath.Pow_Note(pitch[i] + tune[i]) * sr92;
                }
                else if (tune[i] != 0)
                {
                    double fineTune = 1.05946309435929 * SoundMath.Pow_Note(tune[i]) * sampleRate - 1.05946309435929;
                    freq = 22.0 * frequency[i] + fineTune;
                }
                else
                    freq = frequency[i] * sr22;
                // An infinite frequency would leave the position infinite for good, so it is
                // replaced by zero and the position holds.
                if (double.IsInfinity(freq))
                    freq = 0;

                // The step per sample is freq divided by the table length.
                currentSample += freq * sampleRateMult;
                if (currentSample >= waveformBufferLength)
                {
                    currentSample -= waveformBufferLength;
                    // A step larger than a whole table still overshoots after one subtraction, so
                    // the integer part is wrapped by modulo and the fraction kept. For example,
                    // with length 1024, 3000.5 becomes 1976.5, then 952.5.
                    if (currentSample >= waveformBufferLength)
                    {
                        var a = (int)currentSample;
                        currentSample = (int)currentSample % waveformBufferLength + (currentSample - a);
                    }
                }
                else if (currentSample < 0)
                    currentSample = 0;
                // When runAndIdleAmp is zero the output is silent, but the position has already
                // advanced, so the phase keeps running.
                if (runAndIdleAmp[i] != 0)
                {
                    // The position is truncated to an index, not interpolated.
                    outputBuffer[i] = waveformBuffer[(int)currentSample] * volyme[i];
                }
                else
                    outputBuffer[i] = 0;
            }
        }
    }
}
