/*
 * Shows software-rendered frames as a WPF Image by delegating all drawing to a
 * BuiltInGraphicsHost. At EndRender the host's BackBuffer is copied into a WriteableBitmap. A
 * resize replaces the host viewport and the bitmap, then raises ResolutionChanged. EndRender
 * writes the pixels directly when called on the thread that constructed the control. Otherwise it
 * snapshots the pixels and posts the write to the Dispatcher, dropping frames while an earlier
 * post is still pending.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using OpenTK;
using OpenTK.Graphics;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Media.Imaging;
using System.Windows.Forms.Integration;
using SharpDepend.Datatypes;

using System.Collections.ObjectModel;
using SharpDepend.Classes;
using Color = SharpDepend.Datatypes.Color;
using Vector2 = SharpDepend.Datatypes.Vector2;
using Vector4 = SharpDepend.Datatypes.Vector4;

namespace SharpDepend.WindowsDesktop.Renderer
{
    public class SoftwareRenderer : System.Windows.Controls.Image, IGraphicsDevice
    {
        // ==============================================================================
        // ==================================IGraphicsDisplay============================
        // ==============================================================================
        public IGraphicsDisplay GraphicsDisplay { get; private set; }
        /// <summary>
        /// Must run before the first SizeChanged or DisposeDevice, because both lock on
        /// GraphicsDisplay.Locker.
        /// </summary>
        public void Initialize(IGraphicsDisplay graphicsDisplay)
        {
            GraphicsDisplay = graphicsDisplay;
        }

        WriteableBitmap wBitmap;
        private BuiltInGraphicsHost mBuiltInGraphicsHost;

        public ReadOnlyCollection<Datatypes.Texture> Textures { get { return mBuiltInGraphicsHost.Textures; } }
        public bool Ready { get; private set; }

        public event Action ResolutionChanged;
        public event Action OnManualRender;
        public SoftwareRenderer()
            : base()
        {
            // Recorded so EndRender can tell whether it runs on the constructing thread.
            mCreatedThread = Thread.CurrentThread.ManagedThreadId;
            // Starts at 4x4, the same minimum that SetViewportSize enforces.
            mBuiltInGraphicsHost = new BuiltInGraphicsHost(4,4);
            SizeChanged += SoftwareRenderer_SizeChanged;
            Loaded += SoftwareRenderer_Loaded;
            // Fill stretches the bitmap to the element's size, with high-quality scaling when the
            // two differ.
            RenderOptions.SetBitmapScalingMode(this, BitmapScalingMode.HighQuality);
            Stretch = System.Windows.Media.Stretch.Fill;
        }

        private void SoftwareRenderer_Loaded(object sender, RoutedEventArgs e)
        {
            // Uses the measured layout size available at Loaded.
            SetViewportSize(DesiredSize.Width, DesiredSize.Height);
        }

        /// <summary>
        /// Ready is false while the host viewport and bitmap are replaced. Sizes are truncated to
        /// whole pixels and clamped to at least 4, so 2.7 x 300.4 becomes 4 x 300.
        /// ResolutionChanged fires before Ready is set again.
        /// </summary>
        public void SetViewportSize(double width, double height)
        {
            Ready = false;
            width = Math.Max(4, (int)width);
            height = Math.Max(4, (int)height);
            mBuiltInGraphicsHost.SetViewportSize((int)width, (int)height);
            wBitmap = new WriteableBitmap
                ((int)width, (int)height, 64.0, 64.0, System.Windows.Media.PixelFormats.Bgra32, null);
            Source = wBitmap;
            ResolutionChanged?.Invoke();
            Ready = true;
        }

        private void SoftwareRenderer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Holding the display lock keeps a resize from interleaving with other code that holds
            // GraphicsDisplay.Locker.
            lock (GraphicsDisplay.Locker)
            {
                SetViewportSize((int)e.NewSize.Width, (int)e.NewSize.Height);
            }
        }

        private int mCreatedThread;

        public object Locker { get { return mBuiltInGraphicsHost.Locker; } }

        public bool ManualRender
        {
            get { return true; }
        }

        public int RenderWidth { get { return mBuiltInGraphicsHost.RenderWidth; } }
        public int RenderHeight { get { return mBuiltInGraphicsHost.RenderHeight; } }
        public bool Enable { get { return mBuiltInGraphicsHost.Enable; } set { mBuiltInGraphicsHost.Enable = value; } }

        public bool RenderTextures { get { return mBuiltInGraphicsHost.RenderTextures; } set { mBuiltInGraphicsHost.RenderTextures = value; } }

        public bool ManualRendering => false;

        public void RegisterTexture(Datatypes.Texture texture)
        {
            mBuiltInGraphicsHost.RegisterTexture(texture);
        }

        public void UnregisterTexture(Datatypes.Texture texture)
        {
            mBuiltInGraphicsHost.UnregisterTexture(texture);
        }


        public void UpdateTexture(Datatypes.Texture texture)
        {
            mBuiltInGraphicsHost.UpdateTexture(texture);
        }

        public void BeginRender()
        {
            mBuiltInGraphicsHost.BeginRender();
        }

        public void SetClip(Vector4 plane)
        {
            mBuiltInGraphicsHost.SetClip(plane);
        }

        public void ResetClip()
        {
            mBuiltInGraphicsHost.ResetClip();
        }

        public void Draw(ref Datatypes.Vector4 rectangle, Datatypes.Color color)
        {
            mBuiltInGraphicsHost.Draw(ref rectangle, color);
        }

        public void Draw(ref Datatypes.Vector4 rectangle, Datatypes.Color color, Datatypes.Texture texture, ref Datatypes.Vector4 destinationTextureUV)
        {
            mBuiltInGraphicsHost.Draw(ref rectangle, color, texture, ref destinationTextureUV);
        }

        public void DrawLine(Datatypes.Vector2 start, Datatypes.Vector2 end, Datatypes.Color color)
        {
            mBuiltInGraphicsHost.DrawLine(start, end, color);
        }

        public void DrawCircle(Vector2 position, double radius, Color color)
        {
            mBuiltInGraphicsHost.DrawCircle(position, radius, color);
        }

        /// <summary>
        /// These hold the dimensions and pixel snapshot for the dispatched write, captured when
        /// mInvalidating was set.
        /// </summary>
        int renderWidthCopied;
        int renderHeightCopied;
        /// <summary>
        /// True from the moment a cross-thread write is posted until it has run on the dispatcher.
        /// While it is true, further off-thread frames are dropped.
        /// </summary>
        private bool mInvalidating = false;
        int[] pixelsCopied = new int[0];

        public void EndRender()
        {
            // The bitmap is captured locally so a dispatched write targets this frame's bitmap
            // even if a resize replaces wBitmap meanwhile. With no bitmap, meaning before the
            // first resize or after DisposeDevice, nothing renders.
            var bitmapcontext = wBitmap;
            if (bitmapcontext == null)
                return;

            mBuiltInGraphicsHost.EndRender();
            int w = RenderWidth;
            int h = RenderHeight;
            var pixels = mBuiltInGraphicsHost.BackBuffer;
            try
            {
                if (Thread.CurrentThread.ManagedThreadId == mCreatedThread)
                {
                    // The stride is width * 4 because each int in the back buffer is one Bgra32
                    // pixel, so 640 pixels wide gives 2560 bytes per row.
                    Int32Rect rect = new Int32Rect(0, 0, w, h);
                    bitmapcontext.Lock();
                    bitmapcontext.WritePixels(rect,
                        pixels, w * 4, 0);
                    bitmapcontext.AddDirtyRect(rect);
                    bitmapcontext.Unlock();
                }
                else
                {
                    var pixelsToCopyFrom = pixels;
                    if (!mInvalidating)
                    {
                        if (pixelsToCopyFrom != null)
                        {
                            renderWidthCopied = RenderWidth;
                            renderHeightCopied = RenderHeight;
                            mInvalidating = true;
                            // The snapshot buffer is reused and reallocated only when the pixel
                            // count changes; 640x480 needs 307200 ints.
                            if (pixelsToCopyFrom.Length != pixelsCopied.Length)
                                pixelsCopied = new int[pixelsToCopyFrom.Length];
                            Array.Copy(pixelsToCopyFrom, pixelsCopied, pixelsCopied.Length);
                            // BeginInvoke queues the write without waiting, so the rendering
                            // thread continues at once. The copy above keeps later frames from
                            // changing the pixels this write will use.
                            Dispatcher.BeginInvoke((Action)(() =>
                            {
                                Int32Rect rect = new Int32Rect(0, 0, renderWidthCopied, renderHeightCopied);
                                bitmapcontext.Lock();
                                bitmapcontext.WritePixels(rect,
                                    pixelsCopied, renderWidthCopied * 4, 0);
                                bitmapcontext.AddDirtyRect(rect);
                                bitmapcontext.Unlock();
                                mInvalidating = false;
                            }));
                        }
                    }
                }
            }
            catch (Exception e)
            {

            }
        }

        /// <summary>
        /// Detaches the resize handler and drops the bitmap under the display lock, so later
        /// EndRender calls return immediately.
        /// </summary>
        public void DisposeDevice()
        {
            lock (GraphicsDisplay.Locker)
            {
                Ready = false;
                SizeChanged -= SoftwareRenderer_SizeChanged;
                wBitmap = null;
            }
        }

        public void DrawTriangles(FastStructList<Vector2> vertices, FastStructList<ushort> indices, FastStructList<Color> colors)
        {
            mBuiltInGraphicsHost.DrawTriangles(vertices, indices, colors);
        }
    }
}
