// Part of the ImageTools stand-in (see ExtendedImage.cs): encoding hands on to StbImageWriteSharp.
using System.IO;
using StbImageWriteSharp;

namespace ImageTools.IO.Png
{
    public class PngEncoder : IImageEncoder
    {
        public void Encode(ExtendedImage image, Stream stream)
        {
            new ImageWriter().WritePng(image.Pixels, image.PixelWidth, image.PixelHeight, ColorComponents.RedGreenBlueAlpha, stream);
        }
    }
}
