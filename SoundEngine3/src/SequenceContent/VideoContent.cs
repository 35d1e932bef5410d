/*
 * Holds a named list of video frames, each a buffer tagged with a start position, and looks up the
 * frame in effect at a given time.
 */
using System.Collections.Generic;
using SoundEngine3.AudioProcessing;

namespace SoundEngine3.SequenceContent
{
    public class VideoFrame
    {
        public VideoBuffer VideoBuffer { get; set; }
        public double FramePosition { get; set; }
    }

    public class VideoContent
    {
        public string Name { get; set; }
        public List<VideoFrame> Frames { get; set; }

        /// <summary>
        /// Scans from the end and returns the first frame at or before the time, or null. With
        /// positions 0, 40 and 80, a time of 50 returns the frame at 40.
        /// </summary>
        public VideoFrame GetFrame(double nanoSecond)
        {
            for (int i = Frames.Count - 1; i >= 0; i--)
            {
                var frame = Frames[i];
                if (nanoSecond >= frame.FramePosition)
                {
                    return frame;
                }
            }
            return null;
        }
    }
}
