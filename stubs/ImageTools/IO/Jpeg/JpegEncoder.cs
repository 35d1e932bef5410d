// Part of the ImageTools stand-in (see ExtendedImage.cs): encoding hands on to StbImageWriteSharp.
using System.IO;
using StbImageWriteSharp;

namespace ImageTools.IO.Jpeg
{
    public class JpegEncoder : IImageEncoder
    {
        public void Encode(ExtendedImage image, Stream stream)
        {
            new ImageWriter().WriteJpg(image.Pixels, image.PixelWidth, image.PixelHeight, ColorComponents.RedGreenBlueAlpha, stream, 90);
        }
    }
}
