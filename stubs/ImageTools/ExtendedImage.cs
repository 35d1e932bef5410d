// Stand-in for ImageTools.ExtendedImage (ImageTools is served by no registry): an RGBA image
// decoded by the decoders registered in ImageTools.IO.Decoders.
using System;
using System.IO;
using ImageTools.IO;

namespace ImageTools
{
    /// <summary>
    /// An image of 4 bytes per pixel in the order R,G,B,A, row by row.
    /// </summary>
    public class ExtendedImage
    {
        EventHandler mLoadingCompleted;
        EventHandler<UnhandledExceptionEventArgs> mLoadingFailed;
        bool mLoaded;
        Exception mLoadError;

        /// <summary>
        /// A handler added after the image has loaded runs at once.
        /// </summary>
        public event EventHandler LoadingCompleted
        {
            add { if (mLoaded) value(this, EventArgs.Empty); else mLoadingCompleted += value; }
            remove { mLoadingCompleted -= value; }
        }

        /// <summary>
        /// A handler added after loading has failed runs at once.
        /// </summary>
        public event EventHandler<UnhandledExceptionEventArgs> LoadingFailed
        {
            add { if (mLoadError != null) value(this, new UnhandledExceptionEventArgs(mLoadError, false)); else mLoadingFailed += value; }
            remove { mLoadingFailed -= value; }
        }

        public int PixelWidth { get; private set; }
        public int PixelHeight { get; private set; }
        public byte[] Pixels { get; private set; }

        public ExtendedImage()
        {
            Pixels = new byte[0];
        }

        public ExtendedImage(int width, int height)
        {
            SetPixels(width, height, new byte[width * height * 4]);
        }

        public void SetPixels(int width, int height, byte[] pixels)
        {
            if (pixels.Length != width * height * 4)
            {
                throw new ArgumentException("Pixels must hold width * height * 4 bytes.");
            }
            PixelWidth = width;
            PixelHeight = height;
            Pixels = pixels;
        }

        /// <summary>
        /// Decodes the stream on this thread, then raises LoadingCompleted or LoadingFailed; the
        /// callers subscribe afterwards, and their handlers run as they are added.
        /// </summary>
        public void SetSource(Stream stream)
        {
            try
            {
                Load(stream);
            }
            catch (Exception e)
            {
                mLoadError = e;
                mLoadingFailed?.Invoke(this, new UnhandledExceptionEventArgs(e, false));
                return;
            }
            mLoaded = true;
            mLoadingCompleted?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Decodes the stream on this thread with the first registered decoder that knows its header.
        /// </summary>
        void Load(Stream stream)
        {
            MemoryStream memory = new MemoryStream();
            stream.CopyTo(memory);
            byte[] data = memory.ToArray();

            foreach (IImageDecoder decoder in Decoders.GetAvailableDecoders())
            {
                if (decoder.IsSupportedFileFormat(data))
                {
                    decoder.Decode(this, data);
                    return;
                }
            }
            throw new NotSupportedException("No registered decoder reads this image format.");
        }
    }
}
