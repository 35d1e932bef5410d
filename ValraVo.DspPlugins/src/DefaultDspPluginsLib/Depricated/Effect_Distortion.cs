/*
 * Soft-clipping waveshaper applied sample by sample to one or two channels, with data.Output as
 * the final level.
 */
using System;

namespace DefaultDspPluginsLib.Depricated
{
    public static class Effect_Distortion
    {
        public static void Process(ref global::PrireNex.DefaultDspPlugins.Effects.Distortion.DistortionData data,
                                    double[] wav_in_left,
                                    double[] wav_in_right,
                                    double[] wav_out_left,
                                    double[] wav_out_right)
        {
            // Drive is capped at 0.98 so k = 2d/(1-d) stays finite. For example, d = 0.5 gives k =
            // 2, which maps x = 0.5 to 3*0.5/2 = 0.75.
            double new_Dist = data.Dist > 0.98 ? 0.98 : data.Dist;
            double k = 2f * new_Dist / (1.0f - new_Dist);

            for (int i = 0; i < data.Channels; i++)
            {
                var wavIn = i == 0 ? wav_in_left : wav_in_right;
                var wavOut = i == 0 ? wav_out_left : wav_out_right;
                for (int j = data.Length - 1; j >= 0; j--)
                {
                    var x = wavIn[j];
                    wavOut[j] = (1.0f + k) * x / (1.0f + k * Math.Abs(x)) * data.Output;
                }
            }
        }
    }
}
