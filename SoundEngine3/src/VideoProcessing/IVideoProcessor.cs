/*
 * Processes video from an input buffer to an output buffer, or within one buffer.
 */
using SoundEngine3.AudioProcessing;

namespace SoundEngine3.VideoProcessing
{
    public interface IVideoProcessor
    {
        void Process(VideoBuffer input, VideoBuffer output);
        void Process(VideoBuffer buffer);
    }
}
