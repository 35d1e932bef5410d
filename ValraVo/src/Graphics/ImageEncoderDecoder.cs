/*
 * Converts between ImageTools images and SharpDepend textures. The static constructor registers
 * BMP, PNG, JPEG and GIF decoders and BMP, PNG and JPEG encoders before the class is first used.
 * The synchronous loaders reach ImageTools' non-public Load method through reflection and return
 * or call back at once, turning a failure into null; the asynchronous loaders call back from
 * ImageTools' loading events. Each loader ends in CreateTextureFromImage, which packs the image's
 * byte pixels into the Texture's int array, while CreatePng goes the other way.
 */
using ImageTools;
using ImageTools.IO.Bmp;
using ImageTools.IO.Gif;
using ImageTools.IO.Jpeg;
using ImageTools.IO.Png;
using SharpDepend.Datatypes;
using System;
using System.IO;
namespace ValraVo.Graphics
{
    public static class ImageEncoderDecoder
    {
        static ImageEncoderDecoder()
        {
            ImageTools.IO.Decoders.AddDecoder<BmpDecoder>();
            ImageTools.IO.Decoders.AddDecoder<PngDecoder>();
            ImageTools.IO.Decoders.AddDecoder<JpegDecoder>();
            ImageTools.IO.Decoders.AddDecoder<GifDecoder>();

            ImageTools.IO.Encoders.AddEncoder<BmpEncoder>();
            ImageTools.IO.Encoders.AddEncoder<PngEncoder>();
            ImageTools.IO.Encoders.AddEncoder<JpegEncoder>();
        }

        public static ExtendedImage LoadImage(System.IO.Stream stream)
        {
            ExtendedImage image = new ExtendedImage();
            image.SetSource(stream);
            return image;
        }
        private static void Image_LoadingFailed(object sender, UnhandledExceptionEventArgs e)
        {
        }

        private static void Image_LoadingCompleted(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// The callback runs from the LoadingCompleted event, attached before the source is set so
        /// that a quick load cannot complete before it. No failure handler is attached, so a failed
        /// load never calls back.
        /// </summary>
        public static void LoadTextureAsync(
            System.IO.Stream stream,
            Action<Texture> callback)
        {
            var image = new ExtendedImage();

            image.LoadingCompleted += (a, b) =>
            {
                Texture texture = CreateTextureFromImage(image);

                callback.Invoke(texture);
            };
            image.SetSource(stream);
        }
        /// <summary>
        /// Calls back before returning, with the texture or with null and the same tag. An
        /// exception thrown by the callback itself is also caught, after which the callback runs
        /// again with null.
        /// </summary>
        public static void LoadTextureSync(
        System.IO.Stream stream,
        Action<Texture, int> callback,
        int tag)
        {
            try
            {
                var image = new ExtendedImage();
                // Looks up a non-public instance method named Load; if none is found, the Invoke
                // throws and the failure path runs.
                var a = image.GetType().GetMethod("Load", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);

                a.Invoke(image, new object[] { stream });

                Texture texture = CreateTextureFromImage(image);

                callback.Invoke(texture, tag);
            }
            catch (Exception)
            {
                callback.Invoke(null, tag);
            }
        }
        /// <summary>
        /// Same reflection path as above; returns null on failure.
        /// </summary>
        public static Texture LoadTextureSync(
        System.IO.Stream stream)
        {
            try
            {
                var image = new ExtendedImage();
                var a = image.GetType().GetMethod("Load", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);

                a.Invoke(image, new object[] { stream });

                Texture texture = CreateTextureFromImage(image);

                return texture;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Unlike the overload above, a LoadingFailed handler reports failure as a null texture
        /// with the tag.
        /// </summary>
        public static void LoadTextureAsync(
            System.IO.Stream stream,
            Action<Texture, int> callback,int tag)
        {
            var image = new ExtendedImage();
            image.LoadingCompleted += (a, b) =>
            {
                Texture texture = CreateTextureFromImage(image);
                
                callback.Invoke(texture, tag);
            };
            image.LoadingFailed += (a, b) =>
            {
                callback.Invoke(null, tag);
            };
            image.SetSource(stream);
        }

        public static Texture CreateTextureFromImage(ExtendedImage image)
        {
            Texture texture = new Texture(image.PixelWidth, image.PixelHeight);

            var array = image.Pixels;
            var dest = texture.Data;

            // Reads four bytes per pixel from the end backwards; the fourth byte of each group
            // goes to Color first, then the first three. Example: i = 8 covers bytes 8 to 11 and
            // fills pixel 2.
            for (int i = image.Pixels.Length - 4; i >= 0; i -= 4)
            {
                Color newCol = new Color(
                    array[i + 3],
                    array[i + 0],
                    array[i + 1],
                    array[i + 2]);
                dest[i / 4] = newCol.PacketSigned;
            }
            return texture;
        }

        
        public static void CreatePng(Stream outputStream, int[] imageData, int width, int height)
        {
            var decoders = ImageTools.IO.Encoders.GetAvailableEncoders();

            ExtendedImage image = new ExtendedImage(width, height);

            // BlockCopy moves raw bytes, so each int lands in the buffer in machine byte order
            // without the reordering CreateTextureFromImage applies, and it throws if imageData
            // holds fewer bytes than the buffer.
            byte[] data = new byte[image.Pixels.Length];
            // Buffer to byte array coversion
            Buffer.BlockCopy(imageData,0, data,0,data.Length);
            image.SetPixels(width, height, data);

            PngEncoder encoder = new PngEncoder();

            encoder.Encode(image, outputStream);

        }            
    }
}
