/*
 * An empty public class with only a parameterless constructor.
 */
namespace SoundEngine3.VideoProcessing
{
    public class VideoChannel
    {
        public VideoChannel()
        {
        }


    }
}
