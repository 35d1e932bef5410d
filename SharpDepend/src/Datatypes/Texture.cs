using System;
#if NETFX_CORE
using Windows.UI.Xaml;
using Windows.UI.Xaml.Media.Imaging;
using Windows.Foundation;
using Windows.UI.Xaml.Media;
using Windows.Storage;
using Windows.Storage.Streams;
#else
#endif

namespace SharpDepend.Datatypes
{
    /// <summary>
    /// Memory abstraction to handle easier pixels
    /// Don't use WrieableBitmap because of the missing headless renderer
    /// </summary>
    public sealed class Texture
    {

        public int ID { get; private set; }
        static volatile int sID;

        /// <summary>
        /// Height * Width
        /// </summary>
        public int[] Data { get; private set; }

        /// <summary>
        /// Width 
        /// </summary>
        public int Width { get; private set; }

        /// <summary>
        /// Height
        /// </summary>
        public int Height { get; private set; }

        public Vector4 Dimension { get; private set; }

        public event Action<Texture> OnBeginUpdate;
        public event Action<Texture> OnEndUpdate;

        public Texture(int width, int height)
        {
            ID = sID++;
            Width = width;
            Height = height;
            Data = new int[width * height];
            Dimension = new Vector4(0, 0, width, height);
        }

        public Texture(int width, int height, int[] backBuffer)
        {
            ID = sID++;
            Set(width, height, backBuffer);
            Dimension = new Vector4(0, 0, width, height);
        }

        public void Set(int width, int height, int[] backBuffer)
        {
            Width = width;
            Height = height;
            Data = backBuffer; // might cost performance but is necessary to speed up rendering a bit
            Dimension = new Vector4(0, 0, width, height);
        }

        public void TestGenerate()
        {
            var test = Color.Black;
            for (int i = 0; i < Data.Length; i++)
            {
                test.R = (byte)(i * 102660.9);
                test.G = (byte)(i * 13463.7);
                test.B = (byte)(i * 1634630.4);
                Data[i] = (int)test.Packet;
            }
        }

        public Texture Rescale(int newWidth, int newHeight)
        {
            var dest = new Texture(newWidth, newHeight);
            RescaleAlgorithm(dest);
            return dest;
        }

        public void Rescale(Texture destination)
        {
            RescaleAlgorithm(destination);
        }

        void RescaleAlgorithm(Texture destination)
        {
            for (int y = destination.Height - 1; y >= 0; --y)
            {
                for (int x = destination.Width - 1; x >= 0; --x)
                {
                    int newX = (int)(((double)Width / destination.Width) * x);
                    int newY = (int)(((double)Height / destination.Height) * y);
                    int newPixelPosition = y * destination.Width + x;
                    int pixelPosition = newY * Width + newX;
                    if (newPixelPosition >= 0 &&
                        newPixelPosition < destination.Data.Length &&
                        pixelPosition >= 0 &&
                        pixelPosition < Data.Length)
                        destination.Data[newPixelPosition] = Data[pixelPosition];
                }
            }
        }

        /// <summary>
        /// Is a texture dimension a power of two?
        /// </summary>
        public bool IsPowerOfTwo
        {
            get
            {
                return (Width & (Width - 1)) == 0 && (Height & (Height - 1)) == 0;
            }
        }

        public Texture Clone()
        {
            var clone = new Texture(Width, Height);
            clone.ID = ID;
            Array.Copy(Data, clone.Data, Data.Length);
            return clone;
        }

        public override string ToString()
        {
            return ID + " - width:" + Width + ", height: " + Height;
        }

        public void BeginUpdate()
        {
            if (OnBeginUpdate != null)
                OnBeginUpdate(this);
        }

        public void EndUpdate()
        {
            if (OnEndUpdate != null)
                OnEndUpdate(this);
        }
    }
}
