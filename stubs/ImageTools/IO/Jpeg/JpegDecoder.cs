// Part of the ImageTools stand-in (see ExtendedImage.cs).
namespace ImageTools.IO.Jpeg
{
    public class JpegDecoder : StbDecoder
    {
        public JpegDecoder() : base(0xFF, 0xD8)
        {
        }
    }
}
