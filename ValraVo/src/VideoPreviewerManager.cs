/*
 * Routes video frames from the sound engine's video manager to a chosen display. The constructor
 * registers a private previewer as the preview output, and SetVidePreviewerTarget later points it
 * at a display and registers its texture there. Until a target is set, RenderFrame draws nothing.
 */
using RaltaTo.Core;
using SharpDepend;
using SoundEngine3;
using SoundEngine3.AudioProcessing;
using SharpDepend.Datatypes;

namespace ValraVo
{
	public class VideoPreviewerManager
	{
		private IGraphicsDisplay mVideoPreviewerDisplay;
		private RaltaToCore mCore;
		
		VideoPreviewer mViewer;

		public VideoPreviewerManager(RaltaToCore core)
		{
			mCore = core;
			mViewer = new VideoPreviewer();
			mCore.SoundEngine.VideoManager.SetPreviewOutput(mViewer);
		}

		public void SetVidePreviewerTarget(IGraphicsDisplay videoPreviewerDisplay)
		{
			mVideoPreviewerDisplay = videoPreviewerDisplay;
			mViewer.SetVideoPreviewer(videoPreviewerDisplay);
		}

		private class VideoPreviewer : IVideoPreviewer
		{
			IGraphicsDisplay mVideoPreviewerDisplay;
			Texture mTexture;

			public VideoPreviewer()
			{
				// Each frame's width, height and back buffer are passed into this one texture
				// before drawing.
				mTexture = new Texture(256, 256);
			}

			public void RenderFrame(VideoBuffer videoBuffer)
			{
				// Read once into a local so the null checks and the drawing use the same display
				// even if the target is replaced meanwhile.
				var host = mVideoPreviewerDisplay;
				if (host != null && host.GraphicsDevice != null)
				{
					// Drawing holds the display's lock, and Ready is checked inside it, so a frame
					// is skipped while the display is not ready.
					lock (host.Locker)
					{
						if (!host.Ready)
							return;

						// The frame is stretched over the whole render area.
						var destRect = new Vector4(
							0, 0, host.GraphicsDevice.RenderWidth, host.GraphicsDevice.RenderHeight
							);

						var srcRect = Vector4.Default;

						mTexture.Set(videoBuffer.Width, videoBuffer.Height, videoBuffer.BackBuffer);
						host.GraphicsDevice.BeginRender();
						host.GraphicsDevice.Draw(ref destRect, Color.White, mTexture, ref srcRect);
						host.GraphicsDevice.EndRender();
					}
				}
			}

			internal void SetVideoPreviewer(IGraphicsDisplay videoPreviewerDisplay)
			{
				mVideoPreviewerDisplay = videoPreviewerDisplay;
				// The texture is registered with each new display before any frame is drawn on it.
				mVideoPreviewerDisplay.RegisterTexture(mTexture);
			}
		}
	}
}
