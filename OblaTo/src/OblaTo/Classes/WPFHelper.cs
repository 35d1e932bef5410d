using System.IO;
using System.Windows.Media.Imaging;

namespace OblaTo.Classes
{
    static class WPFHelper
    {
        /// <summary>
        /// Builds a BitmapImage from a named embedded resource.
        /// </summary>
        public static BitmapImage GetImage(string embedded)
        {
            using (Stream stream = ValraVo.Resources.EmbeddedResources.GetResource(embedded))
            {
                var image = new BitmapImage();
                image.BeginInit();
                image.StreamSource = stream;
                image.CacheOption = BitmapCacheOption.OnLoad;
                // EndInit runs before the using block disposes the stream. Whether the pixels stay
                // readable after disposal depends on the BitmapImage cache option, which is set
                // to load fully during EndInit.
                image.EndInit();
                return image;
            }
        }
    }
}
