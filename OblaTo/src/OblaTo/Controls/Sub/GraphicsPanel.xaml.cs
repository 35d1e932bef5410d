/*
 * Provides a drawing surface backed by a bitmap shown in the RenderTarget image, with two back
 * ends chosen by mRenderMode: a DrawingVisual replayed into a RenderTargetBitmap, or direct pixel
 * writes into a WriteableBitmap back buffer. Callers must bracket drawing with BeginRender and
 * EndRender. BeginRender opens the drawing context, or locks and clears the back buffer. The draw
 * methods write into whichever target is open. EndRender closes and renders the visual, or marks
 * the whole bitmap dirty and unlocks it. UpdateBitmap sizes the bitmap from the control's actual
 * size at construction and on every resize.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace OblaTo.Controls.Sub
{
    /// <summary>
    /// Interaction logic for GraphicsPanel.xaml
    /// </summary>
    public partial class GraphicsPanel : UserControl
    {
        /// <summary>
        /// Target for RenderTargetBitmap mode, created or replaced in UpdateBitmap when the size
        /// changes.
        /// </summary>
        private RenderTargetBitmap mBmp;
        /// <summary>
        /// Target for WriteableBitmap mode, whose back buffer is written directly between the Lock
        /// in BeginRender and the Unlock in EndRender.
        /// </summary>
        private WriteableBitmap wBitmap;
        /// <summary>
        /// Selects the back end; UpdateBitmap, BeginRender, both DrawRectangle overloads, DrawLine
        /// and EndRender all switch on it.
        /// </summary>
        private RenderMode mRenderMode;
        private DrawingVisual drawingVisual;



        /// <summary>
        /// Open only between BeginRender and EndRender in RenderTargetBitmap mode; draw calls in
        /// that mode go through it.
        /// </summary>
        private DrawingContext drawingContext;

        public double BitmapWidth { get; private set; }

        public double BitmapHeight { get; private set; }
        /// <summary>
        /// Default constructor
        /// </summary>
        public GraphicsPanel()
        {
            InitializeComponent();
            // WriteableBitmap is the back end in use, since mRenderMode is not reassigned anywhere
            // in this class.
            mRenderMode = RenderMode.WriteableBitmap;
            drawingVisual = new DrawingVisual();
            this.SizeChanged += GraphicsPanel_SizeChanged;
            // Runs before layout, when ActualWidth and ActualHeight are 0, so the first bitmap
            // gets the 64x64 minimum.
            UpdateBitmap();
            mBrush = new SolidColorBrush();
            mPen = new Pen(Brushes.Red, 1);
        }

        private void GraphicsPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateBitmap();
        }
        /// <summary>
        /// Refreshes and recreates the renderable bitmap
        /// </summary>
        public void UpdateBitmap()
        {
            // Clamps each side to the range 64 to 4096 and truncates to whole pixels: an
            // ActualWidth of 0 gives 64, 5000 gives 4096 and 300.7 gives 300.
            int width = (int)Math.Max(ActualWidth > 4096 ? 4096 : ActualWidth, 64);
            int height = (int)Math.Max(ActualHeight > 4096 ? 4096 : ActualHeight, 64);
            int dpiWidth = 120;
            int dpiHeight = 96;
            // The pixel loops and offset arithmetic in the draw methods read these values, so they
            // must match the bitmap's pixel size.
            BitmapWidth = width;
            BitmapHeight = height;
            switch (mRenderMode)
            {
                case RenderMode.RenderTargetBitmap:
                    // The bitmap is recreated only when its size differs, so SizeChanged events
                    // that end at the same size keep the existing bitmap.
                    if (mBmp == null || mBmp.Width != width || mBmp.Height != height)
                    {
                        mBmp = new RenderTargetBitmap(width, height, dpiWidth, dpiHeight, PixelFormats.Pbgra32);
                        // A new bitmap object replaced the old one, so the image must be pointed
                        // at it.
                        this.RenderTarget.Source = mBmp;
                    }
                    break;
                case RenderMode.WriteableBitmap:
                    if (wBitmap == null || wBitmap.Width != width || wBitmap.Height != height)
                    {
                        // At 96 DPI, Width in device-independent units equals the pixel width, so
                        // the size check above compares like with like.
                        wBitmap = new WriteableBitmap(width, height,96,96, PixelFormats.Bgra32, null);
                        this.RenderTarget.Source = wBitmap;
                    }
                    break;
            }
            


            
        }

        /// <summary>
        /// Defines a render method for the graphic buffer
        /// </summary>
        public enum RenderMode
        {
            /// <summary>
            /// Will use a RenderTargetBitmap to render the graphics panel
            /// </summary>
            RenderTargetBitmap = 0,
            /// <summary>
            /// Uses a WriteableBitmap to render the graphics panel
            /// </summary>
            WriteableBitmap = 1
        }

        /// <summary>
        /// Begins the rendering operation
        /// </summary>
        public void BeginRender()
        {
            // In WriteableBitmap mode the brush is not used, and the buffer is cleared to zero
            // instead.
            BeginRender(Brushes.Black);
        }

        private Pen mPen;
        private Brush mBrush;

        /// <summary>
        /// Begins the rendering operation
        /// </summary>
        public unsafe void BeginRender(Brush brush)
        {
            switch (mRenderMode)
            {
                case RenderMode.RenderTargetBitmap:
                    // RenderOpen discards the visual's previous content, and the context stays
                    // open until EndRender closes it.
                    drawingContext = drawingVisual.RenderOpen();
                    // Fills the whole pixel area first, giving each frame a background.
                    drawingContext.DrawRectangle(brush, null, new Rect(0, 0, mBmp.PixelWidth, mBmp.PixelHeight));
                    break;
                case RenderMode.WriteableBitmap:
                    // Lock grants write access to BackBuffer, and it stays locked through the draw
                    // calls until EndRender unlocks it.
                    wBitmap.Lock();
                    // Each Bgra32 pixel is treated as one int, with rows BitmapWidth ints long, so
                    // pixel (x, y) sits at BitmapWidth * y + x.
                    int* buffer = (int*)wBitmap.BackBuffer.ToPointer();
                    for (int y = 0; y < BitmapHeight; y++)
                    {
                        for (int x = 0; x < BitmapWidth; x++)
                        {
                            int offset = (int)(BitmapWidth * y + x);
                            buffer[offset] = 0;
                        }
                    }
                    break;
            }
        }
        /// <summary>
        /// Draws a line from <paramref name="start"/> to <paramref name="stop"/>.
        /// </summary>
        ///
        /// <param name="pen">Pen to use</param>
        /// <param name="start">Start point of the line</param>
        /// <param name="stop">End point of the line</param>
        public unsafe void DrawLine(Pen pen, Point start, Point stop)
        {
            switch (mRenderMode)
            {
                case RenderMode.RenderTargetBitmap:
                    if ((start.X > 0 || start.X < BitmapWidth || start.Y > 0 || start.Y < BitmapHeight) && (stop.X > 0 || stop.X < BitmapWidth || stop.Y > 0 || stop.Y < BitmapHeight))
                        drawingContext.DrawLine(pen, start, stop);
                    break;
                case RenderMode.WriteableBitmap:
                    // Writes here rely on the buffer having been locked by BeginRender, and they
                    // use a fixed pixel value, so the pen is ignored.
                    int* buffer = (int*)wBitmap.BackBuffer.ToPointer();
                    int x1 = (int)start.X;
                    int y1 = (int)start.Y;
                    int x2 = (int)stop.X;
                    int y2 = (int)stop.Y;
                    if (y2 == int.MinValue)
                        return;

                    // A steep line is transposed so the loop runs along the longer axis, giving
                    // one pixel per step without gaps.
                    bool steep = Math.Abs(y2 - y1) > Math.Abs(x2 - x1);
                    if (steep)
                    {
                        SharpDepend.Utils.Math.Swap(ref x1, ref y1);
                        SharpDepend.Utils.Math.Swap(ref x2, ref y2);
                    }

                    // Swapping the endpoints makes x increase through the loop, whichever order
                    // the points were given in.
                    if (x1 > x2)
                    {
                        SharpDepend.Utils.Math.Swap(ref x1, ref x2);
                        SharpDepend.Utils.Math.Swap(ref y1, ref y2);
                    }


                    int dx = x2 - x1;
                    int dy = Math.Abs(y2 - y1);
                    // For a line from (0,0) to (4,2): dx is 4, dy is 2 and error starts at 2. The
                    // y value steps up after x=1 and after x=3, which plots (0,0), (1,0), (2,1),
                    // (3,1) and (4,2).
                    int error = dx / 2;
                    int ystep = (y1 < y2) ? 1 : -1;
                    int y = y1;

                    for (int x = x1; x <= x2; ++x)
                    {
                        int offset = 0;
                        if (steep)
                        {
                            // In the transposed case the loop's x is the real row and y the real
                            // column.
                            offset = (int)(BitmapWidth * x + y);
                        }
                        else
                        {
                            offset = (int)(BitmapWidth * y + x);
                        }
                        // Skips any pixel whose offset falls outside the buffer.
                        if (offset >= 0 && offset < BitmapWidth*BitmapHeight)
                            buffer[offset] = unchecked((int)0xffffffff);
                        error = error - dy;
                        if (error < 0)
                        {
                            y += ystep;
                            error += dx;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Applies a rectangle to the rendered bitmap
        /// </summary>
        /// <param name="brush">Brush to use</param>
        /// <param name="pen">Pen outline of rectangle to use. Set to null for no outline.</param>
        /// <param name="rectangle"></param>
        public unsafe void DrawRectangle(Brush brush, Pen pen, Rect rectangle)
        {
            switch (mRenderMode)
            {
                case RenderMode.RenderTargetBitmap:
                    drawingContext.DrawRectangle(brush, pen, rectangle);
                    break;
                case RenderMode.WriteableBitmap:
                    int* buffer = (int*)wBitmap.BackBuffer.ToPointer();
                    // Coordinates are truncated and the fill is half-open. For Rect(2.7, 1, 3, 2),
                    // x runs 2 to 4 and y runs 1 to 2. The brush and pen are not applied in this
                    // mode.
                    int x1 = (int)rectangle.X;
                    int y1 = (int)rectangle.Y;
                    int x2 = (int)rectangle.Right;
                    int y2 = (int)rectangle.Bottom;
                    for (int y = y1; y < y2; y++)
                    {
                        for (int x = x1; x < x2; x++)
                        {
                            int offset = (int)(BitmapWidth * y + x);
                            if (offset >= 0 && offset < BitmapWidth * BitmapHeight)
                                buffer[offset] = unchecked((int)0xffffffff);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Applies an image in <paramref name="source"/> to a rectangle on the rendered surface
        /// </summary>
        /// <param name="rectangle">Rectangle to fit the image to</param>
        /// <param name="source">Image to draw</param>
        public void DrawRectangle(Rect rectangle, ImageSource source)
        {
            // Only RenderTargetBitmap mode draws the image; in WriteableBitmap mode no case
            // matches and the call does nothing.
            switch (mRenderMode)
            {
                case RenderMode.RenderTargetBitmap:
                    drawingContext.DrawImage(source, rectangle);
                    break;
            }
        }

        /// <summary>
        /// Signals completion of the render and applies the render request to the graphics panel itself.
        /// </summary>
        public void EndRender()
        {
            switch (mRenderMode)
            {
                case RenderMode.RenderTargetBitmap:
                    // Closing the context commits the recorded drawing, and Render then rasterizes
                    // the visual into mBmp on top of its existing pixels.
                    drawingContext.Close();
                    mBmp.Render(drawingVisual);
                    break;
                case RenderMode.WriteableBitmap:
                    // Marking the full area dirty before Unlock makes WPF copy the whole back
                    // buffer to the displayed bitmap; AddDirtyRect needs the lock to still be
                    // held.
                    wBitmap.AddDirtyRect(new Int32Rect(0, 0, (int)BitmapWidth, (int)BitmapHeight));
                    wBitmap.Unlock();
                    break;
            }
        }
    }
}
