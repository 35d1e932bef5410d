using SoundEngine3.AudioContent;
using System.Linq;

namespace SoundEngine3
{
    /// <summary>
    /// Platform hook for sample loops; SupportNativeLib reports whether the other members may be
    /// used.
    /// </summary>
    public interface INativeLib
    {
        bool SupportNativeLib { get; }

        /// <summary>
        /// Clear all samples over specified length 
        /// </summary>
        /// <param name="samples"></param>
        /// <param name="offset"></param>
        /// <param name="length"></param>
        void ClearAudio(double[] samples, int offset, int length);

        /// <summary>
        /// Merge specified samples with specified volume 
        /// </summary>
        /// <param name="to"></param>
        /// <param name="from"></param>
        /// <param name="volume"></param>
        void Merge(double[] to, double[] from, double volume);

        /// <summary>
        /// Reports whether the buffer holds any audio.
        /// </summary>
        bool HasAudio(double[] samples);

        /// <summary>
        /// Parameter names are kept as declared; data is passed by reference so the call can update
        /// it.
        /// </summary>
        void MixerChannel_Process(ref MixerChannel.MixerChannelProcessData data, double[] samples1, double[] samples2, double[] samples3, double[] samples4, int samples5, double[] visual_left, double[] visual_right);
    }
}
