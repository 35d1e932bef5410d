/*
 * Displays one frame taken from a VideoBuffer.
 */
using SoundEngine3.AudioProcessing;

namespace SoundEngine3
{
    public interface IVideoPreviewer
    {
        void RenderFrame(VideoBuffer mVideoBuffer);
    }
}
