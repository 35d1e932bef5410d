// Part of the ImageTools stand-in (see ExtendedImage.cs).
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ImageTools.IO
{
    /// <summary>
    /// The decoders that ExtendedImage may use, in the order they were added.
    /// </summary>
    public static class Decoders
    {
        static readonly List<IImageDecoder> mDecoders = new List<IImageDecoder>();

        public static void AddDecoder<TDecoder>() where TDecoder : IImageDecoder, new()
        {
            lock (mDecoders)
            {
                if (!mDecoders.Exists(d => d is TDecoder))
                {
                    mDecoders.Add(new TDecoder());
                }
            }
        }

        public static ReadOnlyCollection<IImageDecoder> GetAvailableDecoders()
        {
            lock (mDecoders)
            {
                return new List<IImageDecoder>(mDecoders).AsReadOnly();
            }
        }
    }
}
