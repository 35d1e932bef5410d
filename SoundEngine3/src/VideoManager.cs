/*
 * Keeps a list of video devices and one active video driver. When a device is selected, the
 * driver's buffer updates are forwarded to this manager's OnBufferUpdate event, which the engine
 * relays to its sequencer. The engine also calls SyncNanoSeconds on every audio buffer. The chosen
 * previewer is stored, so it is applied to whichever driver is selected later. Start, Stop and
 * sync do nothing when no device is selected.
 */
using System;
using System.Collections.Generic;
using SoundEngine3.Internal;
using SoundEngine3.AudioProcessing;
using SoundEngine3.VideoProcessing;

namespace SoundEngine3
{
    public class VideoManager : IPluginManager<VideoManager, VideoDevice>, IPluginManagerCommon<VideoDevice>, IDisposable, IPuginOwner
    {
        private BaseVideoDriver mCurrentVideoDriver;
        private IVideoPreviewer mPreviewer;

        public string Name
        {
            get
            {
                return "Video Collection Manager";
            }
        }
        private List<VideoDevice> mPlugins;
        public event EventOnVideoBuffer OnBufferUpdate;

        public VideoDevice CurrentDevice { get; private set; }


        public IEnumerable<VideoDevice> Plugins
        {
            get
            {
                return mPlugins;
            }
        }

        public VideoManager()
        {
            mPlugins = new List<VideoDevice>();


        }

        public void AddPlugin(VideoDevice pluginManager)
        {
            mPlugins.Add(pluginManager);

        }

        /// <summary>
        /// Detaches the previous driver first: its previewer is cleared and it is unsubscribed, and
        /// CurrentDevice becomes null. Passing null therefore just leaves no device selected.
        /// </summary>
        public void SetPluginDevice(VideoDevice plugin)
        {
            if (mCurrentVideoDriver != null)
            {
                mCurrentVideoDriver.SetPreviewOutput(null);
                mCurrentVideoDriver.OnBufferUpdate -= mCurrentAudioDriver_BufferUpdate;
                mCurrentVideoDriver = null;
                CurrentDevice = null;
            }

            if (plugin != null)
            {

                this.mCurrentVideoDriver = plugin.PlatformAudioDriver;

                mCurrentVideoDriver.SetPreviewOutput(this.mPreviewer);

                this.mCurrentVideoDriver = plugin.PlatformAudioDriver;

                mCurrentVideoDriver.OnBufferUpdate += mCurrentAudioDriver_BufferUpdate;
                mCurrentVideoDriver.SetPreviewOutput(this.mPreviewer);
                

                this.CurrentDevice = plugin;
            }
        }

        /// <summary>
        /// Forwards each buffer from the active driver to this manager's subscribers.
        /// </summary>
        private void mCurrentAudioDriver_BufferUpdate(VideoBuffer videoBuffer, double nanoSecond)
        {
            OnBufferUpdate(videoBuffer, nanoSecond);
        }

        public void Dispose()
        {
            Stop();
        }

        public void Start()
        {
            if (mCurrentVideoDriver != null)
                mCurrentVideoDriver.Start();
        }
        public void Stop()
        {
            if (mCurrentVideoDriver != null)
                mCurrentVideoDriver.Stop();
        }

        /// <summary>
        /// Stored even when no driver is active, so SetPluginDevice can apply it to the next
        /// driver.
        /// </summary>
        public void SetPreviewOutput(IVideoPreviewer previewer)
        {
            this.mPreviewer = previewer;
            if (this.mCurrentVideoDriver != null)
            {
                this.mCurrentVideoDriver.SetPreviewOutput(previewer);
            }
        }

        public void SyncNanoSeconds(double nanoSeconds)
        {
            if (mCurrentVideoDriver != null)
                mCurrentVideoDriver.SyncNanoSeconds(nanoSeconds);
        }
    }
}
