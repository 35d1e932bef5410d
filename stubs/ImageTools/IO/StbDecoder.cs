// Part of the ImageTools stand-in (see ExtendedImage.cs): decoding hands on to StbImageSharp.
using StbImageSharp;

namespace ImageTools.IO
{
    public abstract class StbDecoder : IImageDecoder
    {
        readonly byte[] mSignature;

        protected StbDecoder(params byte[] signature)
        {
            mSignature = signature;
        }

        public bool IsSupportedFileFormat(byte[] data)
        {
            if (data.Length < mSignature.Length)
            {
                return false;
            }
            for (int i = 0; i < mSignature.Length; i++)
            {
                if (data[i] != mSignature[i])
                {
                    return false;
                }
            }
            return true;
        }

        public void Decode(ExtendedImage image, byte[] data)
        {
            // StbImageSharp decodes any format it reads here, whatever this decoder's signature;
            // ImageTools' own decoders each parse only their one format.
            ImageResult result = ImageResult.FromMemory(data, ColorComponents.RedGreenBlueAlpha);
            image.SetPixels(result.Width, result.Height, result.Data);
        }
    }
}
