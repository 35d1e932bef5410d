// Part of the ImageTools stand-in (see ExtendedImage.cs).
namespace ImageTools.IO
{
    public interface IImageDecoder
    {
        /// <summary>True when the data starts with this format's signature.</summary>
        bool IsSupportedFileFormat(byte[] data);

        void Decode(ExtendedImage image, byte[] data);
    }
}
