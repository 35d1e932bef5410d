// Part of the ImageTools stand-in (see ExtendedImage.cs).
namespace ImageTools.IO.Bmp
{
    public class BmpDecoder : StbDecoder
    {
        public BmpDecoder() : base(0x42, 0x4D)
        {
        }
    }
}
