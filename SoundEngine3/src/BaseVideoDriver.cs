/*
 * Defines the abstract contract a platform video back end fulfils: a current clock time, start and
 * stop, a buffer-update event, nanosecond clock sync and a preview output. VideoDevice pairs a
 * VideoManager owner with one such driver and holds no other state.
 */
using System;
using System.Threading;
using SoundEngine3.VideoProcessing;
using SoundEngine3.Internal;

namespace SoundEngine3
{
    /// <summary>
    /// Platform video back end; the engine forwards its buffers and clock sync through
    /// VideoManager.
    /// </summary>
    public abstract class BaseVideoDriver : IDisposable
    {

        public abstract TimeSpan CurrentTime { get; }
        public abstract void Start();
        public abstract void Stop();

        /// <summary>
        /// UI Thread
        /// </summary>
        public abstract event EventOnVideoBuffer OnBufferUpdate;

        public abstract void Dispose();

        public abstract void SyncNanoSeconds(double nanoSeconds);



        public abstract void SetPreviewOutput(IVideoPreviewer previewer);

    }

    public class VideoDevice: IPlugin<VideoManager>, IDisposable
    {

        public VideoManager PluginOwner { get; private set; }
        /// <summary>
        /// Despite its name, this holds the BaseVideoDriver passed to the constructor.
        /// </summary>
        public BaseVideoDriver PlatformAudioDriver { get; private set; }



        public VideoDevice(VideoManager pluginOwner, BaseVideoDriver platformAudioDriver)
        {
            this.PluginOwner = pluginOwner;
            this.PlatformAudioDriver = platformAudioDriver;
        }

        /// <summary>
        /// Releases nothing, and the held driver is not disposed here.
        /// </summary>
        public void Dispose()
        {
        }



    }
}
