// Part of the ImageTools stand-in (see ExtendedImage.cs).
namespace ImageTools.IO.Gif
{
    public class GifDecoder : StbDecoder
    {
        public GifDecoder() : base(0x47, 0x49, 0x46, 0x38)
        {
        }
    }
}
