// Part of the ImageTools stand-in (see ExtendedImage.cs).
using System.IO;

namespace ImageTools.IO
{
    public interface IImageEncoder
    {
        void Encode(ExtendedImage image, Stream stream);
    }
}
