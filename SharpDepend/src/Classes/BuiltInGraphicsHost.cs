/*
 * Software rasterizer that draws rectangles, textured quads, lines, discs, triangles and single
 * pixels into an int array of packed ARGB pixels, indexed row by row as y * width + x. Callers
 * call BeginRender to clear the buffer, issue draw calls and then read BackBuffer. Enable gates
 * most drawing, and it is false until a caller sets it. SetClip stores an optional inclusive clip
 * rectangle that the rectangle, pixel, disc and triangle routines share. SetViewportSize swaps the
 * buffer under Locker, but draw calls copy the buffer, size and clip into locals once and never
 * take the lock.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using SharpDepend.Datatypes;
using SharpDepend.Classes.ProfileredDatatypes.Collections.Generic;

namespace SharpDepend.Classes
{
    /// <summary>
    /// Implements IGraphicsDevice entirely on the CPU, without any display device. Rendering begins
    /// only after the constructor has run and Enable has been set to true.
    /// </summary>
    public class BuiltInGraphicsHost : IGraphicsDevice
    {
        /// <summary>
        /// Width * height packed pixels, with alpha in the top byte and blue in the low byte. It is
        /// replaced whenever SetViewportSize runs.
        /// </summary>
        private int[] mBackBuffer;

        private int mWidth;
        private int mHeight;

        /// <summary>
        /// When true, Draw, DrawPixel, DrawCircle and DrawTriangles skip pixels outside mClipPlane,
        /// and both bounds on each axis are inclusive.
        /// </summary>
        bool mClipPlaneEnable = false;
        Vector4 mClipPlane;

        /// <summary>
        /// Registered textures, which RegisterTexture and UnregisterTexture keep free of
        /// duplicates.
        /// </summary>
        PList<Texture> mTextures;
        /// <summary>
        /// Wraps mTextures once, so Textures always shows the list's current contents without
        /// copying it.
        /// </summary>
        ReadOnlyCollection<Texture> mTexturesReadonly;
        public ReadOnlyCollection<Texture> Textures
        {
            get
            {
                return mTexturesReadonly;
            }
        }

        public IGraphicsDisplay GraphicsDisplay { get; internal set; }

        public event Action ResolutionChanged;
        public event Action DeviceReady;

        /// <summary>
        /// Set to true at the end of the constructor and to false by DisposeDevice.
        /// </summary>
        public bool Ready { get; set; }

        /// <summary>
        /// The lock object that SetViewportSize takes while it swaps the size and the buffer,
        /// exposed so that callers can hold the same lock.
        /// </summary>
        public object Locker { get; private set; }

        /// <summary>
        /// Returns the live array itself, so a caller reading it sees later draws, and after a
        /// resize it must fetch the property again.
        /// </summary>
        public int[] BackBuffer
        {
            get
            {
                return mBackBuffer;
            }
        }

        /// <summary>
        /// Exchanges two values. DrawLineAA uses it to reorder endpoints so that its loops always
        /// run toward larger coordinates.
        /// </summary>
        private static void Swap<T>(ref T lhs, ref T rhs)
        {
            T temp;
            temp = lhs;
            lhs = rhs;
            rhs = temp;
        }

        public void Initialize(IGraphicsDisplay graphicsDisplay)
        {
            GraphicsDisplay = graphicsDisplay;
        }

        /// <summary>
        /// Enable is left at its default of false, so a new host draws nothing until a caller turns
        /// it on.
        /// </summary>
        public BuiltInGraphicsHost(int width, int height)
        {
            RenderTextures = true;
            // Locker must exist before SetViewportSize runs, because that method locks on it.
            Locker = new object();

            // The list receives a name and this host as its owner.
            mTextures = new PList<Texture>("Textures", this);
            mTexturesReadonly = new ReadOnlyCollection<Texture>(mTextures);

            SetViewportSize(width, height);

            Ready = true;
        }

        public void SetViewportSize(double width, double height)
        {
            lock (Locker)
            {
                // Fractional sizes are truncated, so 800.9 x 600.2 gives an 800 x 600 buffer with
                // 480000 pixels.
                mWidth = (int)width;
                mHeight = (int)height;
                // The new buffer starts with every pixel set to 0. Any drawing done before the
                // resize is dropped.
                mBackBuffer = new int[mWidth * mHeight];
            }
        }

        /// <summary>
        /// Adopts a buffer that the caller supplies instead of allocating one. Its length must
        /// equal width * height.
        /// </summary>
        public void SetViewportSize(double width, double height, int[] customBackbuffer)
        {
            lock (Locker)
            {
                mWidth = (int)width;
                mHeight = (int)height;
                mBackBuffer = customBackbuffer;
                if (mWidth * mHeight != customBackbuffer.Length)
                {
                    throw new ArgumentOutOfRangeException("Width and height pixels do not match the custom backbuffer.");
                }
            }
        }

        public bool Enable { get; set; }

        /// <summary>
        /// When false, Draw ignores any texture it is given and paints the plain colour instead.
        /// </summary>
        public bool RenderTextures { get; set; }

        public int RenderWidth
        {
            get
            {
                return mWidth;
            }
        }
        public int RenderHeight
        {
            get
            {
                return mHeight;
            }
        }

        /// <summary>
        /// Throws on a duplicate, so each texture appears in the list at most once.
        /// </summary>
        public void RegisterTexture(Texture texture)
        {
            if (mTextures.Contains(texture))
            {
                throw new Exception("Texture already added.");
            }

            mTextures.Add(texture);
        }

        /// <summary>
        /// Throws if the texture was never registered or has already been removed.
        /// </summary>
        public void UnregisterTexture(Texture texture)
        {
            if (!mTextures.Contains(texture))
            {
                throw new Exception("Texture can not be removed. It do not exist.");
            }

            mTextures.Remove(texture);
        }

        public void UpdateTexture(Texture texture)
        {
        }

        /// <summary>
        /// Clears every pixel to 0 while Enable is true; otherwise the previous frame stays in
        /// place.
        /// </summary>
        public void BeginRender()
        {
            if (Enable)
                Array.Clear(mBackBuffer, 0, mBackBuffer.Length);
        }

        /// <summary>
        /// Turns on clipping for the later draw calls until ResetClip runs.
        /// </summary>
        public void SetClip(Vector4 plane)
        {
            mClipPlaneEnable = true;
            mClipPlane = plane;
        }

        public void ResetClip()
        {
            mClipPlaneEnable = false;
        }

        /// <summary>
        /// Passes a null texture, so the call ends in either the plain alpha blend or the opaque
        /// row fill, depending on color.A.
        /// </summary>
        public void Draw(ref Vector4 rectangle, Color color)
        {
            if (Enable)
            {
                // Only a placeholder for the ref parameter, since no texture coordinates are read
                // when the texture is null.
                Vector4 dummy = Vector4.Default;
                Draw(ref rectangle, color, null, ref dummy);
            }
        }

        /// <summary>
        /// Picks one of four paths. If color.A is below 255, the texture is blended per pixel, or
        /// the plain colour is blended when there is no texture. If color.A is 255, the texture is
        /// tinted and copied, or the rows are filled with the colour. destinationTextureUV is never
        /// read; sampling depends only on the rectangle and the texture size.
        /// </summary>
        public void Draw(ref Vector4 rectangle, Color color, Texture texture, ref Vector4 destinationTextureUV)
        {
            if (Enable)
            {
                // The fields are copied once, so each call works with a single size, buffer and
                // clip setting.
                int backbufferWidth = mWidth;
                int backbufferHeight = mHeight;
                int[] backbuffer = mBackBuffer;
                bool clipEnable = mClipPlaneEnable;
                Vector4 clipPlane = mClipPlane;

                // Coordinates are truncated and negative ones clamp to 0, so a rectangle starting
                // at X = -5.7 starts drawing at column 0.
                int startX = Math.Max(0, (int)rectangle.X);
                int startY = Math.Max(0, (int)rectangle.Y);
                int endX = Math.Max(0, (int)rectangle.X2);
                int endY = Math.Max(0, (int)rectangle.Y2);

                // Clamped to the buffer size; the loops stop before endX and endY, so the last
                // column and row are reached.
                startX = Math.Min(backbufferWidth, startX);
                startY = Math.Min(backbufferHeight, startY);
                endX = Math.Min(backbufferWidth, endX);
                endY = Math.Min(backbufferHeight, endY);

                // How far the rectangle extends past the right or bottom edge. X2 = 1030 on a
                // 1024-wide buffer gives 6.
                int overflowX = (int)Math.Max(0d, rectangle.X2 - backbufferWidth);
                int overflowY = (int)Math.Max(0d, rectangle.Y2 - backbufferHeight);

                double alphaF = 0.00392156862745098 * color.A;
                byte A = color.A;
                byte R = color.R;
                byte G = color.G;
                byte B = color.B;

                // Any colour that is not fully opaque takes the blending paths and returns at the
                // end of this block.
                if (color.A < byte.MaxValue) // the color has alpha
                {
                    if ((texture != null) && (RenderTextures))
                    {
                        // Texels per screen pixel. A 64-texel-wide texture stretched over 128
                        // pixels gives 0.5, so every texel is used twice.
                        double fx_size = texture.Width / (double)rectangle.Width;
                        double fy_size = texture.Height / (double)rectangle.Height;
                        // First texture row and column to sample when the top or left is cut off:
                        // the rectangle size, minus the drawn span, minus the far-side overflow.
                        // E.g. height 100 at Y = -20 draws rows 0..79, so sampling starts at row
                        // 20, scaled by fy_size. Cut on the far side, a fractional start can give
                        // -1, so sampling starts at row or column 0 at the least.
                        int t_endY = Math.Max(0, (int)(rectangle.Height - (endY - startY)) - overflowY);
                        int t_endX = Math.Max(0, (int)(rectangle.Width - (endX - startX)) - overflowX);
                        for (int y = startY, fy = t_endY; y < endY; y++, fy++)
                        {
                            // Texture row for this screen row, truncated. With fy_size 0.5, rows
                            // fy 0 and 1 both sample texture row 0.
                            int py1 = (int)(fy_size * fy);
                            int y_witdh = texture.Width * py1;
                            int backbufferWidthY = backbufferWidth * y;
                            for (int x = startX, fx = t_endX; x < endX; x++, fx++)
                            {
                                if (clipEnable)
                                {
                                    if ((x < clipPlane.X) || (x > clipPlane.X2) || (y < clipPlane.Y) || (y > clipPlane.Y2)) continue;
                                }

                                // Texel index within the row, truncated from the scaled column.
                                int px1 = (int)(y_witdh + fx_size * fx);

                                // Skips any sample whose index falls past the end of the texture
                                // data.
                                if (px1 >= texture.Data.Length) continue;
                                int colorB = texture.Data[px1];

                                // Texture data is unpacked with red in the low byte and blue in
                                // the third byte. The result is written back with red moved up to
                                // the back buffer's third byte.
                                byte a = (byte)(colorB & 0x000000FF);
                                byte b = (byte)((colorB & 0x0000FF00) >> 8);
                                byte c = (byte)((colorB & 0x00FF0000) >> 16);
                                byte d = (byte)((colorB & 0xFF000000) >> 24);

                                // Tints by the colour with >> 8 in place of / 255, which darkens
                                // slightly. A texel of 200 with R = 255 gives 199, and a texel
                                // alpha of 255 with A = 128 gives 127.
                                a = (byte)((a * R) >> 8);
                                b = (byte)((b * G) >> 8);
                                c = (byte)((c * B) >> 8);
                                d = (byte)((d * A) >> 8);

                                int pos = backbufferWidthY + x;
                                int col = backbuffer[pos];

                                // The back buffer holds ARGB, so its red is the third byte.
                                byte a2 = (byte)((col & 0x00FF0000) >> 16);
                                byte b2 = (byte)((col & 0x0000FF00) >> 8);
                                byte c2 = (byte)(col & 0x000000FF);

                                // For a byte, ~d is 255 - d, the weight kept by the existing
                                // pixel.
                                byte nalf = (byte)~d;

                                // Weighted mix of the old and new channels. Old 100 and new 200 at
                                // d = 128 give (100*127 + 200*128) >> 8 = 149.
                                a2 = (byte)(((a2 * nalf) + a * d) >> 8);
                                b2 = (byte)(((b2 * nalf) + b * d) >> 8);
                                c2 = (byte)(((c2 * nalf) + c * d) >> 8);

                                // The stored alpha is forced to 255 whatever the blend was.
                                backbuffer[pos] = (int)(0xff000000 | a2 << 16 | b2 << 8 | c2);
                            }
                        }
                    }
                    else
                    {
                        // Plain colour blend with no texture; this path is also taken when
                        // RenderTextures is false.
                        for (int y = startY; y < endY; y++)
                        {
                            int backbufferWidthY = backbufferWidth * y;
                            for (int x = startX; x < endX; x++)
                            {
                                if (clipEnable)
                                {
                                    if ((x < clipPlane.X) || (x > clipPlane.X2) || (y < clipPlane.Y) || (y > clipPlane.Y2)) continue;
                                }

                                int pos = backbufferWidthY + x;

                                int col = backbuffer[pos];

                                // The existing pixel is read as ARGB, so a is blue and c is red,
                                // and each is mixed with the matching channel of the colour.
                                byte a = (byte)(col & 0x000000FF);
                                byte b = (byte)((col & 0x0000FF00) >> 8);
                                byte c = (byte)((col & 0x00FF0000) >> 16);
                                byte d = (byte)((col & 0xFF000000L) >> 24);

                                // (byte)~A is 255 - A. With A = 64, a blue of 40 over an old value
                                // of 200 gives (200*191 + 40*64) >> 8 = 159.
                                a = (byte)(((a * (byte)~A) + B * A) >> 8);
                                b = (byte)(((b * (byte)~A) + G * A) >> 8);
                                c = (byte)(((c * (byte)~A) + R * A) >> 8);
                                // Alpha adds up and saturates at 255, so 200 + 128 is stored as
                                // 255.
                                d = (byte)(A + d > 255 ? 255 : A + d);

                                backbuffer[pos] = (int)((d << 24) | (c << 16) | (b << 8) | a);
                            }
                        }
                    }
                    // This return keeps the opaque paths below from also running for translucent
                    // colours.
                    return;
                }

                // Opaque colour with a texture. Fully opaque texels are tinted and copied, and any
                // other texel is blended by its own alpha alone.
                if ((texture != null) && (RenderTextures))
                {
                    double dwDecimalX = rectangle.Width;

                    double fx_size = texture.Width / (double)rectangle.Width;
                    double fy_size = texture.Height / (double)rectangle.Height;

                    int lwd = texture.Width;
                    int[] textureData = texture.Data;
                    int textLen = textureData.Length;


                    // Same starting-row rule as in the blended texture path above.
                    int t_endY = Math.Max(0, (int)(rectangle.Height - (endY - startY)) - overflowY);


                    for (int y = startY, fy = t_endY; y < endY; y++, fy++)
                    {
                        // Starting texture column, computed the same way as t_endX above but
                        // recomputed for each row.
                        int px2 = Math.Max(0, (int)(dwDecimalX - (endX - startX)) - overflowX);
                        int py1 = (int)(fy_size * fy);
                        int y_witdh = lwd * py1;
                        int backbufferWidthY = backbufferWidth * y;
                        for (int x = startX, fx = px2; x < endX; x++, fx++)
                        {
                            if (clipEnable)
                            {
                                if ((x < clipPlane.X) || (x > clipPlane.X2) || (y < clipPlane.Y) || (y > clipPlane.Y2)) continue;
                            }

                            // Index into the texture data. Samples past its end are skipped
                            // instead of wrapping around.
                            int pos = (int)(y_witdh + fx_size * fx);

                            if (pos >= textLen) continue;
                            int colorB = textureData[pos];

                            byte a = (byte)(colorB & 0x000000FF);
                            byte b = (byte)((colorB & 0x0000FF00) >> 8);
                            byte c = (byte)((colorB & 0x00FF0000) >> 16);
                            byte d = (byte)((colorB & 0xFF000000) >> 24);

                            // A texel alpha of 255 needs no read of the back buffer and is simply
                            // overwritten.
                            if (d == 255)
                            {

                                a = (byte)((R * a) >> 8);
                                b = (byte)((G * b) >> 8);
                                c = (byte)((B * c) >> 8);

                                int pos2 = backbufferWidthY + x;
                                backbuffer[pos2] = unchecked((int)((0 | a << 16 | b << 8 | c) | 0xFF000000));
                            }
                            else
                            {
                                // A partly transparent texel uses only its own alpha d as the
                                // weight, because the colour's alpha is 255 on this path.
                                int pos2 = backbufferWidthY + x;
                                int col = backbuffer[pos2];

                                a = (byte)((R * a) >> 8);
                                b = (byte)((G * b) >> 8);
                                c = (byte)((B * c) >> 8);

                                byte a2 = (byte)((col & 0x00FF0000) >> 16);
                                byte b2 = (byte)((col & 0x0000FF00) >> 8);
                                byte c2 = (byte)(col & 0x000000FF);

                                byte nalf = (byte)~d;

                                a2 = (byte)(((a2 * nalf) + a * d)>>8);
                                b2 = (byte)(((b2 * nalf) + b * d)>>8);
                                c2 = (byte)(((c2 * nalf) + c * d)>>8);

                                backbuffer[pos2] = unchecked((int)(0xFF000000 | a2 << 16 | b2 << 8 | c2));
                            }
                        }
                    }
                    return;
                }

                // For the plain fill the clip rectangle is applied to the span bounds instead of
                // being tested per pixel. The + 1 makes X2 and Y2 inclusive, matching the
                // per-pixel tests elsewhere.
                if (clipEnable)
                {
                    startX = Math.Max(startX, (int)mClipPlane.X1);
                    startY = Math.Max(startY, (int)mClipPlane.Y1);
                    endX = Math.Min(endX, (int)mClipPlane.X2 + 1);
                    endY = Math.Min(endY, (int)mClipPlane.Y2 + 1);

                    startX = Math.Max((int)mClipPlane.X1 - 1, startX);
                    startY = Math.Max((int)mClipPlane.Y1 - 1, startY);
                    endX = Math.Min((int)mClipPlane.X2 + 1, endX);
                    endY = Math.Min((int)mClipPlane.Y2 + 1, endY);
                }

                // Each row from startX to endX - 1 is handed to MemSet with the packed colour, so
                // pixels are overwritten without blending. If clipping makes endX smaller than
                // startX, a negative length is passed.
                for (int i = startY; i < endY; i++)
                {
                    int dwOff = backbufferWidth * i + startX;
                    int length = endX - startX;

                    PeformanceHelper.MemSet(backbuffer, dwOff, length, ToArgb(color));
                }
            }
        }

        /// <summary>
        /// Enable is tested here before drawing, while DrawLineAA and DrawWuLine draw whatever its
        /// value.
        /// </summary>
        public void DrawLine(Vector2 start, Vector2 end, Color color)
        {
            if (Enable)
            {
                DrawLineAA((int)start.X, (int)start.Y, (int)end.X, (int)end.Y, color);
            }
        }

        /// <summary>
        /// Drops color.A; dla_plot then rebuilds the colour with alpha 255.
        /// </summary>
        public void DrawLineAA(int x1, int y1, int x2, int y2, Color color)
        {
            DrawLineAA(x1, y1, x2, y2, color.R, color.G, color.B);
        }

        /// <summary>
        /// Fractional part with the sign of x, because the cast truncates toward zero: 2.75 gives
        /// 0.75 and -1.25 gives -0.25.
        /// </summary>
        private double decimals(double x)
        {
            return x - (int)x;
        }

        /// <summary>
        /// Complement of decimals. 2.75 gives 0.25, the weight of the lower of two neighbouring
        /// pixels.
        /// </summary>
        private double reverseDecimals(double x)
        {
            return 1 - decimals(x);
        }

        private void dla_plot(uint x, uint y, float br, int r, int g, int b)
        {
            Color c = new Color(255, r, g, b);
            dla_plot(x, y, c, br);
        }

        /// <summary>
        /// Mixes the colour into one pixel with weight br, where 0 keeps the old pixel and 1
        /// replaces it.
        /// </summary>
        private void dla_plot(uint x, uint y, Color color, float br)
        {
            // A negative int cast to uint becomes a very large value, so the >= width and >=
            // height tests also reject coordinates that were negative. The < 0 tests can never be
            // true.
            if ((x >= (uint)mWidth) || (x < 0) || (y >= (uint)mHeight) || (y < 0))
            {
                return;
            }

            int A = 0;
            int R = 0;
            int G = 0;
            int B = 0;
            GetPixel((int)x, (int)y, ref R, ref G, ref B, ref A);

            // The pixel keeps the larger of its own alpha and the line's alpha.
            A = A > color.A ? A : color.A;

            // Linear mix. An old value of 0 with a line value of 200 at br = 0.25 gives 50.
            R = (int)(R * (1.0 - br) + color.R * br);
            G = (int)(G * (1.0 - br) + color.G * br);
            B = (int)(B * (1.0 - br) + color.B * br);

            DrawPixel((int)x, (int)y, R, G, B, A);
        }

        /// <summary>
        /// Antialiased line in the style of Xiaolin Wu. It steps along the longer axis and splits
        /// each step's coverage between the two pixels that straddle the exact position on the
        /// other axis.
        /// </summary>
        public void DrawLineAA(int x1, int y1, int x2, int y2, int r, int g, int b)
        {
            double dx = x2 - x1;
            double dy = y2 - y1;

            // Shallow lines step in x and steep lines step in y. Ties, including a single point,
            // go to the steep branch.
            if (Math.Abs(dx) > Math.Abs(dy))
            {
                // Endpoints are ordered so that x increases through the loop.
                if (x2 < x1)
                {
                    Swap(ref x1, ref x2);
                    Swap(ref y1, ref y2);
                }

                // Change in y per column. dx is never 0 here because |dx| > |dy|.
                double gradient = dy / dx;

                double xend = x1;
                double yend = y1 + gradient * (xend - x1);
                // The endpoints are integers, so x1 + 0.5 always has a fractional part of 0.5 and
                // xgap is 0.5, which plots each end pixel at half weight.
                double xgap = reverseDecimals(x1 + 0.5);

                uint xpxl1 = (uint)(int)xend;
                uint ypxl1 = (uint)(int)yend;

                // The end pixel and the one below it share the coverage. With yend = 3 exactly,
                // row 3 gets 1 * 0.5 and row 4 gets 0.
                dla_plot(xpxl1, ypxl1, (float)(reverseDecimals(yend) * xgap), r, g, b);
                dla_plot(xpxl1, ypxl1 + 1, (float)(decimals(yend) * xgap), r, g, b);
                // The y of the line at column x1 + 1, advanced by gradient for each column.
                double intery = yend + gradient; // first y-intersection for the main loop

                xend = x2;
                yend = y2 + gradient * (xend - x2);
                // decimals(x2 + 0.5) is also 0.5 for integer x2, which gives the far end the same
                // half weight.
                xgap = decimals(x2 + 0.5);
                uint xpxl2 = (uint)(int)xend;
                uint ypxl2 = (uint)(int)yend;

                dla_plot(xpxl2, ypxl2, (float)(reverseDecimals(yend) * xgap), r, g, b);
                dla_plot(xpxl2, ypxl2 + 1, (float)(decimals(yend) * xgap), r, g, b);

                // Covers only the columns between the two ends, which were drawn above. From (0,0)
                // to (4,2), intery steps 0.5, 1.0, 1.5, so column 1 splits 0.5/0.5 across rows 0
                // and 1.
                for (int x = x1 + 1; x <= x2 - 1; x++)
                {
                    // x only increases, so once it passes the right edge no later column can be
                    // visible.
                    if (x >= mWidth) break;
                    dla_plot((uint)x, (uint)(int)intery, (float)reverseDecimals(intery), r, g, b);
                    dla_plot((uint)x, (uint)(int)intery + 1, (float)decimals(intery), r, g, b);
                    intery += gradient;
                }
            }
            else
            {
                // Mirror of the shallow branch with the roles of x and y swapped, so y increases
                // through the loop.
                if (y2 < y1)
                {
                    Swap(ref x1, ref x2);
                    Swap(ref y1, ref y2);
                }

                // dy can be 0 here only when dx is also 0, a single point, and the guard avoids
                // dividing by zero.
                double gradient = dy == 0 ? 0 : dx / dy;

                double yend = y1;
                double xend = x1 + gradient * (yend - y1);
                double ygap = reverseDecimals(y1 + 0.5);

                uint ypxl1 = (uint)(int)yend;
                uint xpxl1 = (uint)(int)xend;

                dla_plot(xpxl1, ypxl1, (float)(reverseDecimals(xend) * ygap), r, g, b);
                dla_plot(xpxl1, ypxl1 + 1, (float)(decimals(xend) * ygap), r, g, b);
                double interx = xend + gradient;

                yend = y2;
                xend = x2 + gradient * (yend - y2);
                ygap = decimals(y2 + 0.5);

                uint ypxl2 = (uint)(int)yend;
                uint xpxl2 = (uint)(int)xend;

                dla_plot(xpxl2, ypxl2, (float)(reverseDecimals(xend) * ygap), r, g, b);
                dla_plot(xpxl2, ypxl2 + 1, (float)(decimals(xend) * ygap), r, g, b);

                for (int y = y1 + 1; y <= y2 - 1; y++)
                {
                    if (y >= mHeight) break;
                    dla_plot((uint)(int)interx, (uint)y, (float)reverseDecimals(interx), r, g, b);
                    dla_plot((uint)(int)interx + 1, (uint)y, (float)decimals(interx), r, g, b);
                    interx += gradient;
                }
            }
        }

        /// <summary>
        /// Both the coordinates and the colour are narrowed. The coordinates are cast to short,
        /// which wraps values outside -32768..32767.
        /// </summary>
        public void DrawWuLine(int x1, int y1, int x2, int y2, Color color)
        {
            DrawWuLine((short)x1, (short)y1, (short)x2, (short)y2, ToArgb(color));
        }

        /// <summary>
        /// Colour -1 has every bit set, so A, R, G and B all read 255.
        /// </summary>
        public void DrawWuLine(double x1, double y1, double x2, double y2)
        {
            DrawWuLine((short)x1, (short)y1, (short)x2, (short)y2, -1);
        }

        /// <summary>
        /// Integer line using a 16-bit error accumulator. Each step the pixel on the line and its
        /// neighbour on the minor axis are mixed from the line colour and the existing pixel, with
        /// weights taken from the accumulator's top byte.
        /// </summary>
        public void DrawWuLine(short x1, short y1, short x2, short y2, int clrLine)
        {
            // Returns without drawing when both endpoints lie beyond the same edge. Partly visible
            // lines carry on, and DrawPixel drops any pixels that are off screen.
            if (((x1 < 0) && (x2 < 0)
                    || (y1 < 0) && (y2 < 0)
                    || (x1 > mWidth) && (x2 > mWidth)
                    || (y1 > mHeight) && (y2 > mHeight)))
            {
                return;
            }

            int X0 = x1, Y0 = y1, X1 = x2, Y1 = y2;
            // Orders the endpoints so that Y0 <= Y1. dy is then never negative, and the direction
            // in x goes into sx.
            if (Y0 > Y1) { int t = Y0; Y0 = Y1; Y1 = t; t = X0; X0 = X1; X1 = t; }
            DrawPixel(X0, Y0, clrLine); // первая точка в любом случае рисуется

            // рассчитываем направление X
            int dx = X1 - X0;
            int sx;
            if (dx >= 0) { sx = 1; }
            else { sx = -1; dx = -dx; }

            // рассчитываем направление Y
            int dy = Y1 - Y0;
            // A horizontal line needs no blending: dx more pixels are stepped one at a time in x.
            if (dy == 0) { while (dx-- != 0) { X0 = X0 + sx; DrawPixel(X0, Y0, clrLine); } return; } // горизонтальная линия
            // Vertical line: dy more pixels straight down. The do-while is safe because dy > 0
            // here.
            if (dx == 0) { do { Y0++; DrawPixel(X0, Y0, clrLine); } while (--dy != 0); return; } // вертикальная
            // An exact 45-degree line steps one pixel diagonally each time, with no blending.
            if (dx == dy) { do { X0 = X0 + sx; Y0++; DrawPixel(X0, Y0, clrLine); } while (--dy != 0); return; } // диагональная

            // Error accumulator kept in 16 bits by the ushort cast. When it wraps past 65535 the
            // line steps once on the minor axis.
            ulong e = 0;
            int A = (clrLine >> 24) & 0xFF;
            int R = (clrLine >> 16) & 0xFF;
            int G = (clrLine >> 8) & 0xFF;
            int B = clrLine & 0xFF;

            // Luma of the line colour, using the usual 0.299 / 0.587 / 0.114 weights.
            double backBrightness = R * 0.299 + G * 0.587 + B * 0.114;
            if (dy > dx)
            {
                // Step added per row, as a 16.16 fraction dx/dy. With dx = 1 and dy = 4, w =
                // 16384, so e runs 16384, 32768, 49152, then wraps to 0 and X moves by sx.
                ulong w = (ulong)((long)dx << 16) / (ulong)(long)dy;  // коррекция
                // Runs dy - 1 times, because the first and last pixels are drawn outside the loop.
                while (--dy != 0)
                {  // рассчитываем смещение
                    ulong t = e;
                    // A result no greater than the old value means the addition wrapped, so the
                    // minor coordinate advances.
                    e = (ushort)(e + w);
                    if (e <= t) X0 = X0 + sx;  // вывод пиксела
                    Y0++;
                    // Top byte of the accumulator, 0..255, used as the blend weight. For such
                    // values, alpha ^ 255 equals 255 - alpha.
                    ulong alpha = (e >> 8);

                    int clBackA = 0;
                    int clBackR = 0;
                    int clBackG = 0;
                    int clBackB = 0;

                    GetPixel(X0, Y0, ref clBackR, ref clBackG, ref clBackB, ref clBackA);

                    // R and B are swapped back here after GetPixel's own swap. The luma below then
                    // weights the values in that order.
                    int currentBackR = clBackB;
                    int currentBackG = clBackG;
                    int currentBackB = clBackR;
                    int currentBackA = clBackA;

                    // Luma of the existing pixel. It is compared with the line's luma to choose
                    // between alpha and 255 - alpha.
                    double currentBrightness = currentBackB * 0.299 + currentBackG * 0.587 + currentBackR * 0.114;

                    byte colorR = currentBackB > R ? (byte)(((double)(backBrightness < currentBrightness ? (alpha) : (alpha ^ 255)) / byte.MaxValue * (double)(currentBackB - R)) + R) : (byte)((double)(backBrightness < currentBrightness ? (alpha) : (alpha ^ 255)) / byte.MaxValue * (double)(R - currentBackB) + currentBackB);
                    byte colorG = currentBackG > G ? (byte)(((double)(backBrightness < currentBrightness ? (alpha) : (alpha ^ 255)) / byte.MaxValue * (double)(currentBackG - G)) + G) : (byte)((double)(backBrightness < currentBrightness ? (alpha) : (alpha ^ 255)) / byte.MaxValue * (double)(G - currentBackG) + currentBackG);
                    byte colorB = currentBackR > B ? (byte)(((double)(backBrightness < currentBrightness ? (alpha) : (alpha ^ 255)) / byte.MaxValue * (double)(currentBackR - B)) + B) : (byte)((double)(backBrightness < currentBrightness ? (alpha) : (alpha ^ 255)) / byte.MaxValue * (double)(B - currentBackR) + currentBackR);
                    byte colorA = currentBackA > A ? (byte)(((double)(backBrightness < currentBrightness ? (alpha) : (alpha ^ 255)) / byte.MaxValue * (double)(currentBackA - A)) + A) : (byte)((double)(backBrightness < currentBrightness ? (alpha) : (alpha ^ 255)) / byte.MaxValue * (double)(A - currentBackA) + currentBackA);

                    // The pixel on the line proper. The next block treats its neighbour one step
                    // across in x with the opposite weight choice, so the two share the coverage.
                    DrawPixel(X0, Y0, colorR, colorG, colorB, colorA);
                    // компонента чистого цвета
                    GetPixel(X0 + sx, Y0, ref clBackR, ref clBackG, ref clBackB, ref clBackA);

                    currentBackR = clBackB;
                    currentBackG = clBackG;
                    currentBackB = clBackR;
                    currentBackA = clBackA;

                    currentBrightness = currentBackB * 0.299 + currentBackG * 0.587 + currentBackR * 0.114;

                    // The weight choice is inverted compared with the pixel above, so the pair
                    // adds up to a full step of coverage.
                    colorR = currentBackB > R ? (byte)(((double)(backBrightness < currentBrightness ? (alpha ^ 255) : (alpha)) / byte.MaxValue * (double)(currentBackB - R)) + R) : (byte)((double)(backBrightness < currentBrightness ? (alpha ^ 255) : (alpha)) / byte.MaxValue * (double)(R - currentBackB) + currentBackB);
                    colorG = currentBackG > G ? (byte)(((double)(backBrightness < currentBrightness ? (alpha ^ 255) : (alpha)) / byte.MaxValue * (double)(currentBackG - G)) + G) : (byte)((double)(backBrightness < currentBrightness ? (alpha ^ 255) : (alpha)) / byte.MaxValue * (double)(G - currentBackG) + currentBackG);
                    colorB = currentBackR > B ? (byte)(((double)(backBrightness < currentBrightness ? (alpha ^ 255) : (alpha)) / byte.MaxValue * (double)(currentBackR - B)) + B) : (byte)((double)(backBrightness < currentBrightness ? (alpha ^ 255) : (alpha)) / byte.MaxValue * (double)(B - currentBackR) + currentBackR);
                    colorA = currentBackA > A ? (byte)(((double)(backBrightness < currentBrightness ? (alpha ^ 255) : (alpha)) / byte.MaxValue * (double)(currentBackA - A)) + A) : (byte)((double)(backBrightness < currentBrightness ? (alpha ^ 255) : (alpha)) / byte.MaxValue * (double)(A - currentBackA) + currentBackA);


                    DrawPixel(X0 + sx, Y0, colorR, colorG, colorB, colorA);
                    // компонента с альфой
                }
                // The far endpoint is drawn with the unblended colour.
                DrawPixel(X1, Y1, clrLine); // последняя точка - тоже

                return;
            }

            // Shallow case: the same accumulator as above, with dy/dx per column, and the
            // neighbour pixel lies one row down instead of one column across.
            ulong ww = (ulong)((long)dy << 16) / (ulong)(long)dx;  // коррекция
            // Also runs dx - 1 times, since dx > 0 at this point.
            while (--dx > 0)
            {  // рассчитываем смещение
                ulong t = e;
                // Wrapping past 65535 moves the line down one row.
                e = (ushort)(e + ww);
                if (e <= t) Y0++;
                X0 = X0 + sx;
                ulong alpha = (e >> 8);

                int clBackA = 0;
                int clBackR = 0;
                int clBackG = 0;
                int clBackB = 0;

                GetPixel(X0, Y0, ref clBackR, ref clBackG, ref clBackB, ref clBackA);
                // The same R/B reordering and luma test as in the steep branch.
                int currentBackR = clBackB;
                int currentBackG = clBackG;
                int currentBackB = clBackR;
                int currentBackA = clBackA;

                double currentBrightness = currentBackB * 0.299 + currentBackG * 0.587 + currentBackR * 0.114;

                byte colorR = currentBackB > R ? (byte)(((double)(backBrightness < currentBrightness ? (alpha) : (alpha ^ 255)) / byte.MaxValue * (double)(currentBackB - R)) + R) : (byte)((double)(backBrightness < currentBrightness ? (alpha) : (alpha ^ 255)) / byte.MaxValue * (double)(R - currentBackB) + currentBackB);
                byte colorG = currentBackG > G ? (byte)(((double)(backBrightness < currentBrightness ? (alpha) : (alpha ^ 255)) / byte.MaxValue * (double)(currentBackG - G)) + G) : (byte)((double)(backBrightness < currentBrightness ? (alpha) : (alpha ^ 255)) / byte.MaxValue * (double)(G - currentBackG) + currentBackG);
                byte colorB = currentBackR > B ? (byte)(((double)(backBrightness < currentBrightness ? (alpha) : (alpha ^ 255)) / byte.MaxValue * (double)(currentBackR - B)) + B) : (byte)((double)(backBrightness < currentBrightness ? (alpha) : (alpha ^ 255)) / byte.MaxValue * (double)(B - currentBackR) + currentBackR);
                byte colorA = currentBackA > A ? (byte)(((double)(backBrightness < currentBrightness ? (alpha) : (alpha ^ 255)) / byte.MaxValue * (double)(currentBackA - A)) + A) : (byte)((double)(backBrightness < currentBrightness ? (alpha) : (alpha ^ 255)) / byte.MaxValue * (double)(A - currentBackA) + currentBackA);

                // The pixel on the line in the current column. The pixel one row below gets the
                // complementary weight.
                DrawPixel(X0, Y0, colorR, colorG, colorB, colorA);
                // компонента чистого цвета

                GetPixel(X0, Y0 + 1, ref clBackR, ref clBackG, ref clBackB, ref clBackA);

                currentBackR = clBackB;
                currentBackG = clBackG;
                currentBackB = clBackR;
                currentBackA = clBackA;

                currentBrightness = currentBackB * 0.299 + currentBackG * 0.587 + currentBackR * 0.114;

                colorR = currentBackB > R ? (byte)(((double)(backBrightness < currentBrightness ? (alpha ^ 255) : (alpha)) / byte.MaxValue * (double)(currentBackB - R)) + R) : (byte)((double)(backBrightness < currentBrightness ? (alpha ^ 255) : (alpha)) / byte.MaxValue * (double)(R - currentBackB) + currentBackB);
                colorG = currentBackG > G ? (byte)(((double)(backBrightness < currentBrightness ? (alpha ^ 255) : (alpha)) / byte.MaxValue * (double)(currentBackG - G)) + G) : (byte)((double)(backBrightness < currentBrightness ? (alpha ^ 255) : (alpha)) / byte.MaxValue * (double)(G - currentBackG) + currentBackG);
                colorB = currentBackR > B ? (byte)(((double)(backBrightness < currentBrightness ? (alpha ^ 255) : (alpha)) / byte.MaxValue * (double)(currentBackR - B)) + B) : (byte)((double)(backBrightness < currentBrightness ? (alpha ^ 255) : (alpha)) / byte.MaxValue * (double)(B - currentBackR) + currentBackR);
                colorA = currentBackA > A ? (byte)(((double)(backBrightness < currentBrightness ? (alpha ^ 255) : (alpha)) / byte.MaxValue * (double)(currentBackA - A)) + A) : (byte)((double)(backBrightness < currentBrightness ? (alpha ^ 255) : (alpha)) / byte.MaxValue * (double)(A - currentBackA) + currentBackA);

                // Neighbour below, which shares the coverage. It is not checked against the buffer
                // here; DrawPixel discards it if it is out of range.
                DrawPixel(X0, Y0 + 1, colorR, colorG, colorB, colorA);
                // компонента с альфой
            }
            // The far endpoint is drawn with the unblended colour.
            DrawPixel(X1, Y1, clrLine); // последняя точка - тоже
        }

        /// <summary>
        /// Leaves r, g, b and a unchanged when the index falls outside the buffer. An x past the
        /// width reads a pixel of the neighbouring row.
        /// </summary>
        public void GetPixel(int x, int y, ref int r, ref int g, ref int b, ref int a)
        {
            // Only the flat index is range-checked, so a negative x on row 1 reads from the end of
            // row 0 instead of being rejected.
            int index = mWidth * y + x;
            if (index < 0 || index >= mBackBuffer.Length) return;
            int argb = mBackBuffer[index];

            // R and B are swapped going out, so r holds the low byte of the stored pixel.
            Color color = new Color(argb);

            // The back buffer holds ARGB, so red is the third byte and blue the low one.
            r = color.B;
            g = color.G;
            b = color.R;
            a = color.A;
        }

        /// <summary>
        /// Leaves color untouched when the index is outside the buffer.
        /// </summary>
        private void GetPixel(int x, int y, ref Color color)
        {
            int index = y * mWidth + x;
            if (index >= 0 && index < mBackBuffer.Length) color.PacketSigned = mBackBuffer[index];
        }

        /// <summary>
        /// Packs the four channels through Color and writes them with the int overload.
        /// </summary>
        public void DrawPixel(int x, int y, int r, int g, int b, int a)
        {
            Color color = new Color(a, r, g, b, true);
            DrawPixel(x, y, color.PacketSigned);
        }

        public void DrawPixel(int x, int y, int color)
        {
            DrawPixel(x, y , new Color(color));
        }

        /// <summary>
        /// The final write for all pixel-level drawing. Pixels off the buffer or outside the clip
        /// rectangle are dropped, and anything else is overwritten without blending.
        /// </summary>
        private void DrawPixel(int x, int y, Color color)
        {
            Vector4 clipPlane = mClipPlane;

            bool clipEnable = mClipPlaneEnable;

            int xd = x;
            int yd = y;

            // Unlike GetPixel, this tests x and y separately, so an x past the width never spills
            // into the next row.
            if ((xd < mWidth) && (xd >= 0) && (yd < mHeight) && (yd >= 0))
            {

                if (clipEnable)
                {
                    if ((x < clipPlane.X) || (x > clipPlane.X2) || (y < clipPlane.Y) || (y > clipPlane.Y2)) return;
                }

                int index = mWidth * yd + xd;
                mBackBuffer[index] = (int)color.Packet;
            }

        }

        /// <summary>
        /// Рисует круг с заливкой
        /// </summary>
        /// <param name="position">Позиция круга</param>
        /// <param name="radius">Радиус круга</param>
        /// <param name="color">Цвет круга</param>
        public void DrawCircle(Vector2 position, double radius, Color color)
        {
            // Filled disc centred on the truncated position, with the radius truncated to an
            // integer. A negative radius draws nothing because the loops never start.
            if (Enable)
            {
                int backbufferWidth = mWidth;
                int backbufferHeight = mHeight;
                int[] backbuffer = mBackBuffer;               

                bool clipEnable = mClipPlaneEnable;
                Vector4 clipPlane = mClipPlane;

                int dx = (int)position.X;
                int dy = (int)position.Y;
                int r = (int)radius;
                // Scans the square from -r to r on both axes and keeps offsets within the radius.
                for (int i = -r; i <= r; i++)
                {
                    for (int j = -r; j <= r; j++)
                    {
                        // Inclusive test. For r = 2, offset (2,0) is drawn because 4 <= 4, but
                        // (2,1) is not because 5 > 4.
                        if (((j * j + i * i) <= (r * r)))
                        {
                            int xd = dx + j;
                            int yd = dy + i;
                            if ((xd < backbufferWidth) && (xd >= 0) && (yd < backbufferHeight) && (yd >= 0))
                            {

                                if (clipEnable)
                                {
                                    if ((xd < clipPlane.X) || (xd > clipPlane.X2) || (yd < clipPlane.Y) || (yd > clipPlane.Y2)) continue;
                                }

                                int index = backbufferWidth * yd + xd;
                                // Overwrites the pixel without blending.
                                backbuffer[index] = ToArgb(color);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Packs a colour the way the back buffer stores it: alpha, red, green, blue from the top
        /// byte down.
        /// </summary>
        private static int ToArgb(Color color)
        {
            return (color.A << 24) | (color.R << 16) | (color.G << 8) | color.B;
        }

        /// <summary>
        /// Fills each triangle of three indices. The colour is interpolated between the colours of
        /// the three vertices and blended by its alpha.
        /// </summary>
        public void DrawTriangles(FastStructList<Vector2> vertices, FastStructList<ushort> indices, FastStructList<Color> colors)
        {
            if (!Enable)
                return;

            int width = mWidth;
            int height = mHeight;
            int[] backbuffer = mBackBuffer;
            // Indices are taken three at a time. One or two leftover indices at the end are
            // ignored.
            for (int i = 0; i + 2 < indices.Count; i += 3)
            {
                Vector2 p0 = vertices[indices[i]];
                Vector2 p1 = vertices[indices[i + 1]];
                Vector2 p2 = vertices[indices[i + 2]];
                // Colours are looked up by the same index as vertices, so colors must cover every
                // index that is used.
                Color c0 = colors[indices[i]];
                Color c1 = colors[indices[i + 1]];
                Color c2 = colors[indices[i + 2]];

                // Twice the signed area. Its sign shows the winding; the weights divide by it, so
                // either winding fills the same pixels.
                double area = (p1.X - p0.X) * (p2.Y - p0.Y) - (p2.X - p0.X) * (p1.Y - p0.Y);
                // Triangles with zero area are skipped, which also avoids dividing by zero.
                if (area == 0)
                    continue;

                // Bounding box rounded outward and clamped to the buffer, so only pixels that can
                // be covered are tested.
                int minX = Math.Max(0, (int)Math.Floor(Math.Min(p0.X, Math.Min(p1.X, p2.X))));
                int minY = Math.Max(0, (int)Math.Floor(Math.Min(p0.Y, Math.Min(p1.Y, p2.Y))));
                int maxX = Math.Min(width - 1, (int)Math.Ceiling(Math.Max(p0.X, Math.Max(p1.X, p2.X))));
                int maxY = Math.Min(height - 1, (int)Math.Ceiling(Math.Max(p0.Y, Math.Max(p1.Y, p2.Y))));
                // Clipping narrows the box. Ceiling on X1 and Y1 keeps the first column and row
                // inside the clip, and X2 and Y2 stay inclusive.
                if (mClipPlaneEnable)
                {
                    minX = Math.Max(minX, (int)Math.Ceiling(mClipPlane.X1));
                    minY = Math.Max(minY, (int)Math.Ceiling(mClipPlane.Y1));
                    maxX = Math.Min(maxX, (int)mClipPlane.X2);
                    maxY = Math.Min(maxY, (int)mClipPlane.Y2);
                }

                for (int y = minY; y <= maxY; y++)
                {
                    double py = y + 0.5;
                    for (int x = minX; x <= maxX; x++)
                    {
                        // Coverage is tested at the pixel centre, so a pixel is filled when the
                        // point (x + 0.5, y + 0.5) lies inside or on an edge.
                        double px = x + 0.5;
                        // Barycentric weights of the pixel centre; all three share the sign of
                        // area inside the triangle.
                        double w0 = ((p1.X - px) * (p2.Y - py) - (p2.X - px) * (p1.Y - py)) / area;
                        double w1 = ((p2.X - px) * (p0.Y - py) - (p0.X - px) * (p2.Y - py)) / area;
                        double w2 = 1.0 - w0 - w1;
                        // A negative weight puts the centre outside the triangle. A weight of 0
                        // lies on an edge and is kept, so edges shared with a neighbour may be
                        // drawn twice.
                        if (w0 < 0 || w1 < 0 || w2 < 0)
                            continue;

                        // Colours are interpolated by weight. At the centroid each weight is 1/3,
                        // so vertex alphas of 255, 0 and 0 give 85.
                        int alpha = (int)(c0.A * w0 + c1.A * w1 + c2.A * w2);
                        int r = (int)(c0.R * w0 + c1.R * w1 + c2.R * w2);
                        int g = (int)(c0.G * w0 + c1.G * w1 + c2.G * w2);
                        int b = (int)(c0.B * w0 + c1.B * w1 + c2.B * w2);

                        int pos = width * y + x;
                        int col = backbuffer[pos];
                        // This blend divides by 255, unlike the >> 8 used in Draw. Alpha 255
                        // replaces the old colour exactly.
                        int inverse = 255 - alpha;
                        r = (((col >> 16) & 0xFF) * inverse + r * alpha) / 255;
                        g = (((col >> 8) & 0xFF) * inverse + g * alpha) / 255;
                        b = ((col & 0xFF) * inverse + b * alpha) / 255;
                        // Alpha adds up and saturates at 255, as in Draw's plain colour blend.
                        int a = Math.Min(255, ((col >> 24) & 0xFF) + alpha);
                        backbuffer[pos] = (a << 24) | (r << 16) | (g << 8) | b;
                    }
                }
            }
        }

        /// <summary>
        /// No work is needed here, because drawing writes straight into the back buffer.
        /// </summary>
        public void EndRender()
        {
        }

        /// <summary>
        /// Always false, as is ManualRendering.
        /// </summary>
        public bool ManualRender { get { return false; } }

        public bool ManualRendering { get { return false; } }

        /// <summary>
        /// Only clears Ready. The buffer and the registered textures are kept.
        /// </summary>
        public void DisposeDevice()
        {
            Ready = false;
        }

        public event Action RaiseOnRender;
        public event Action OnManualRender;
    }
}
