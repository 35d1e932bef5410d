/*
 * Fills output with a low-frequency modulation signal, one value per sample. Values are read from
 * the lookup table waveForm, or taken from a sine when waveForm is null. The caller keeps
 * currentSample between calls as a running sample counter. The free-running mode (sync zero)
 * continues from that counter, while tempo-sync mode restarts it from sync_position on every call.
 * Each value is scaled by amplitude[i] and then shifted by amplitudeOffset[i].
 */
using System;

namespace DefaultDspPluginsLib.Depricated
{
    public static class Common_Modulizer_LFO
    {
        public static void Process
            (
                int length,
                int waveformBufferLength, 
                ref double currentSample, 
                double sync, 
                double sync_position, double tempo, 
                double[] frequency, 
                double[] amplitude, 
                double[] amplitudeOffset, 
                double[] waveForm, 
                double[] output, 
                double sampleRate
            )
        {
            // From here sampleRate holds the sample period, so the multiplications below divide by
            // the rate.
            sampleRate = 1.0 / sampleRate;
            if (waveForm != null)
            {
                if (sync == 0)
                {
                    for (int i = 0; i < length; i++)
                    {
                        // Pre-increment, so the first output of a call uses the stored counter
                        // plus one.
                        var r = ++currentSample;
                        // The table index is elapsed cycles times table length. At 2 Hz, 48000 Hz
                        // and a 1024-entry table, counter 12000 gives 12000*2/48000*1024 = 512,
                        // half way through the table; the modulo wraps later cycles.
                        var next = (uint)(r * frequency[i] * sampleRate * waveformBufferLength);
                        output[i] = waveForm[next % waveformBufferLength] * amplitude[i] + amplitudeOffset[i];
                    }
                }
                else
                {
                    currentSample = sync_position;
                    double syncTimeDiv = (double)sync * 0.001;
                    // Cycles per sample are beats per second divided by sync/1000. At 120 BPM,
                    // sync 1000 gives one cycle per beat and sync 500 gives two.
                    double s = tempo / 60.0 * sampleRate / syncTimeDiv;
                    for (int i = 0; i < length; i++)
                    {
                        var r = ++currentSample;
                        var next = (uint)(r * s * waveformBufferLength);
                        output[i] = waveForm[next % waveformBufferLength] * amplitude[i] + amplitudeOffset[i];
                    }
                }
            }
            else
            {
                if (sync == 0)
                {
                    for (int i = 0; i < length; i++)
                    {
                        var r = ++currentSample;
                        output[i] = Math.Sin(2 * Math.PI * r * frequency[i] * sampleRate) * amplitude[i] + amplitudeOffset[i];
                    }
                }
                else
                {
                    currentSample = sync_position;
                    double syncTimeDiv = (double)sync * 0.001;
                    double procTime = tempo / 60.0 * sampleRate / syncTimeDiv;
                    for (int i = 0; i < length; i++)
                    {
                        var r = ++currentSample;
                        output[i] = Math.Sin(2 * Math.PI * r * procTime) * amplitude[i] + amplitudeOffset[i];
                    }
                }
            }
        }
    }
}
