// Part of the ImageTools stand-in (see ExtendedImage.cs).
namespace ImageTools.IO.Png
{
    public class PngDecoder : StbDecoder
    {
        public PngDecoder() : base(0x89, 0x50, 0x4E, 0x47)
        {
        }
    }
}
