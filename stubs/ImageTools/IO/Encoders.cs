// Part of the ImageTools stand-in (see ExtendedImage.cs).
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ImageTools.IO
{
    /// <summary>
    /// The encoders that were registered, in the order they were added.
    /// </summary>
    public static class Encoders
    {
        static readonly List<IImageEncoder> mEncoders = new List<IImageEncoder>();

        public static void AddEncoder<TEncoder>() where TEncoder : IImageEncoder, new()
        {
            lock (mEncoders)
            {
                if (!mEncoders.Exists(e => e is TEncoder))
                {
                    mEncoders.Add(new TEncoder());
                }
            }
        }

        public static ReadOnlyCollection<IImageEncoder> GetAvailableEncoders()
        {
            lock (mEncoders)
            {
                return new List<IImageEncoder>(mEncoders).AsReadOnly();
            }
        }
    }
}
