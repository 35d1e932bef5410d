/*
 * Resonant filter effect with one FilterResonance per channel. Cutoff and Res read from the first
 * filter and write to all of them. Setup rebuilds the filters for a new channel count and sample
 * rate and carries the current settings over.
 */
using SoundEngine3.AudioProcessing.Filters;

namespace DefaultDspPluginsLib.Depricated
{
    public class Effect_Resonance
    {
        public double Cutoff {
            get { return resonants[0].Cutoff; }
            set { foreach (var resonant in resonants) resonant.Cutoff = value; }
        }
        public double Res
        {
            get { return resonants[0].Res; }
            set { foreach (var resonant in resonants) resonant.Res = value; }
        }

        FilterResonance[] resonants;
        public Effect_Resonance()
        {
            resonants = new FilterResonance[1];
            resonants[0] = new FilterResonance();
            resonants[0].Reset();
        }

        public void Setup(int channels, double sampleRate)
        {
            // Saved before the array is replaced, since the getters read the old first filter.
            double reso = Res;
            double cut = Cutoff;
            resonants = new FilterResonance[channels];
            for (int i = channels -1; i >= 0;  i--)
            {
                resonants[i] = new FilterResonance();
                resonants[i].SetBitrate(sampleRate);
            }
            Res = reso;
            Cutoff = cut;
        }

        public void Process
        (
            int channels,
            double[] wav_in_left,
            double[] wav_in_right,
            double[] wav_out_left,
            double[] wav_out_right)
        {
            // Only one or two channels are processed; any other count leaves the outputs
            // untouched.
            if (channels == 1)
                resonants[0].Process(wav_in_left, wav_out_left);
            else if (channels == 2)
            {
                resonants[0].Process(wav_in_left, wav_out_left);
                resonants[1].Process(wav_in_right, wav_out_right);
            }
        }
    }
}
