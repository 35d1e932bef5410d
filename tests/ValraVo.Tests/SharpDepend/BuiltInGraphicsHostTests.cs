using System;
using SharpDepend.Classes;
using SharpDepend.Datatypes;
using Xunit;

namespace ValraVo.Tests.SharpDepend
{
    public class BuiltInGraphicsHostTests
    {
        // The back buffer holds one ARGB int per pixel, as a Bgra32 bitmap shows it.
        private static int Pixel(BuiltInGraphicsHost host, int x, int y) => host.BackBuffer[y * host.RenderWidth + x];

        private static BuiltInGraphicsHost NewHost()
        {
            var host = new BuiltInGraphicsHost(16, 16) { Enable = true };
            host.BeginRender();
            return host;
        }

        [Fact]
        public void FilledRectangleKeepsRedAndBlueInPlace()
        {
            var host = NewHost();
            var rectangle = new Vector4(2, 2, 8, 8);
            host.Draw(ref rectangle, new Color(255, 255, 0, 0));

            Assert.Equal(unchecked((int)0xFFFF0000), Pixel(host, 4, 4));
            Assert.Equal(0, Pixel(host, 10, 10));
        }

        [Fact]
        public void HalfTransparentColourBlendsWithWhatIsBelow()
        {
            var host = NewHost();
            var rectangle = new Vector4(0, 0, 10, 10);
            host.Draw(ref rectangle, new Color(255, 0, 0, 255));
            host.Draw(ref rectangle, new Color(128, 255, 0, 0));

            int pixel = Pixel(host, 4, 4);
            Assert.InRange((pixel >> 16) & 0xFF, 120, 135);
            Assert.InRange(pixel & 0xFF, 120, 135);
        }

        [Fact]
        public void TexturedRectangleBlendsTranslucentTexelsOverTheBackground()
        {
            var host = NewHost();
            var background = new Vector4(0, 0, 12, 12);
            host.Draw(ref background, new Color(255, 0, 0, 255));

            // Texels hold R in the low byte: an opaque white texel and a fully transparent one.
            var texture = new Texture(2, 1, new[] { unchecked((int)0xFFFFFFFF), 0x00FFFFFF });
            var rectangle = new Vector4(0, 0, 10, 10);
            var uv = Vector4.ZeroOne;
            host.Draw(ref rectangle, Color.White, texture, ref uv);

            Assert.Equal(0xFE, (Pixel(host, 2, 2) >> 16) & 0xFF);
            int clear = Pixel(host, 7, 2);
            Assert.Equal(0, (clear >> 16) & 0xFF);
            Assert.InRange(clear & 0xFF, 250, 255);
        }

        [Fact]
        public void TrianglesFillTheirInsideOnly()
        {
            var host = NewHost();
            var vertices = new FastStructList<Vector2>();
            vertices.AddRange(new[] { new Vector2(0, 0), new Vector2(15, 0), new Vector2(0, 15) });
            var indices = new FastStructList<ushort>();
            indices.AddRange(new ushort[] { 0, 1, 2 });
            var colors = new FastStructList<Color>();
            colors.AddRange(new[] { Color.Green, Color.Green, Color.Green });

            host.DrawTriangles(vertices, indices, colors);

            Assert.Equal(unchecked((int)0xFF00FF00), Pixel(host, 3, 3));
            Assert.Equal(0, Pixel(host, 13, 13));
        }

        /// <summary>
        /// A rectangle over the whole viewport fills the last row and column, its texture starting
        /// at the first texel; under a clip, an opaque fill reaches the clip's far edge as a
        /// textured one does.
        /// </summary>
        [Fact]
        public void OpaqueFillsReachTheLastRowAndColumnAndTheClipsFarEdge()
        {
            var texture = new Texture(2, 1, new[] { unchecked((int)0xFF0000FF), unchecked((int)0xFFFF0000) });
            var uv = Vector4.ZeroOne;
            var whole = new Vector4(0, 0, 16, 16);
            var host = NewHost();
            host.Draw(ref whole, Color.Red);
            Assert.Equal(unchecked((int)0xFFFF0000), Pixel(host, 15, 15));
            host.Draw(ref whole, Color.White, texture, ref uv);
            Assert.Equal(0xFE, (Pixel(host, 7, 0) >> 16) & 0xFF);
            Assert.Equal(0xFE, Pixel(host, 15, 15) & 0xFF);
            // A texture wider than a rectangle that starts between pixels and ends past the edge.
            var past = new Vector4(0.6, 0, 17.5, 16);
            host.Draw(ref past, Color.White, new Texture(32, 1, new int[32]), ref uv);

            foreach (var draw in new Action<BuiltInGraphicsHost>[] { h => h.Draw(ref whole, Color.Red), h => h.Draw(ref whole, Color.White, texture, ref uv) })
            {
                host = NewHost();
                host.SetClip(new Vector4(4, 4, 12, 12));
                draw(host);

                Assert.NotEqual(0, Pixel(host, 12, 12));
                Assert.Equal(0, Pixel(host, 13, 13));
            }
        }

        /// <summary>A shape that starts outside the clip rectangle still draws its part inside it.</summary>
        [Fact]
        public void ShapesStartingOutsideTheClipDrawWhatIsInsideIt()
        {
            var texture = new Texture(2, 1, new[] { unchecked((int)0xFFFFFFFF), unchecked((int)0xFFFFFFFF) });
            var uv = Vector4.ZeroOne;
            var draws = new Action<BuiltInGraphicsHost>[]
            {
                host => { var rectangle = new Vector4(0, 0, 10, 10); host.Draw(ref rectangle, new Color(128, 255, 0, 0)); },
                host => { var rectangle = new Vector4(0, 0, 10, 10); host.Draw(ref rectangle, new Color(128, 255, 255, 255), texture, ref uv); },
                host => { var rectangle = new Vector4(0, 0, 10, 10); host.Draw(ref rectangle, Color.White, texture, ref uv); },
                host => host.DrawCircle(new Vector2(3, 3), 5, Color.Red),
            };
            foreach (var draw in draws)
            {
                var host = NewHost();
                host.SetClip(new Vector4(4, 4, 12, 12));
                draw(host);

                Assert.NotEqual(0, Pixel(host, 6, 6));
                Assert.Equal(0, Pixel(host, 2, 2));
            }
        }

        /// <summary>
        /// Lines, pixels and circles reach the top row and left column; a line of no length draws
        /// its point only, and one starting outside the buffer keeps its course.
        /// </summary>
        [Fact]
        public void LinesReachTheTopRowAndLeftColumnAndKeepTheirCourseFromOutside()
        {
            var host = NewHost();
            host.DrawPixel(0, 5, unchecked((int)0xFFFF0000));
            host.DrawLine(new Vector2(0, 0), new Vector2(10, 0), Color.White);
            host.DrawCircle(new Vector2(1, 12), 3, Color.Red);
            host.DrawLine(new Vector2(4, 8), new Vector2(4, 8), Color.White);
            Assert.Equal(unchecked((int)0xFFFF0000), Pixel(host, 0, 5));
            Assert.Equal(unchecked((int)0xFFFFFFFF), Pixel(host, 5, 0));
            Assert.Equal(unchecked((int)0xFFFF0000), Pixel(host, 0, 12));
            Assert.NotEqual(0, Pixel(host, 4, 8));
            Assert.Equal(0, Pixel(host, 0, 8));

            var sloped = NewHost();
            sloped.DrawLine(new Vector2(-5, 3), new Vector2(10, 8), Color.White);
            sloped.DrawLine(new Vector2(13, -5), new Vector2(13, 0), Color.White);
            Assert.NotEqual(0, Pixel(sloped, 4, 6));
            Assert.Equal(0, Pixel(sloped, 4, 4));
            Assert.Equal(0, Pixel(sloped, 13, 8));
        }

        /// <summary>
        /// A sloped Wu line steps across its minor axis, sharing each step's coverage between two
        /// pixels; one reaching past the buffer draws its inside part, and a Color keeps its channels.
        /// </summary>
        [Fact]
        public void WuLinesStepAcrossTheirMinorAxisAndDrawWhatIsInsideTheBuffer()
        {
            var steep = NewHost();
            steep.DrawWuLine(2.0, 2.0, 5.0, 10.0);
            Assert.Equal(0, Pixel(steep, 2, 9));
            Assert.Equal(255, ((Pixel(steep, 4, 9) >> 16) & 0xFF) + ((Pixel(steep, 5, 9) >> 16) & 0xFF));

            var shallow = NewHost();
            shallow.DrawWuLine(2.0, 2.0, 12.0, 6.0);
            Assert.NotEqual(0, Pixel(shallow, 7, 4));
            Assert.Equal(0, Pixel(shallow, 10, 2));

            var outside = NewHost();
            outside.DrawWuLine(5.0, -3.0, 9.0, 10.0);
            outside.DrawWuLine(2.0, 10.0, 14.0, 16.0);
            outside.DrawWuLine(1, 14, 12, 14, new Color(255, 255, 0, 0));
            Assert.Equal(unchecked((int)0xFFFFFFFF), Pixel(outside, 9, 10));
            Assert.Equal(unchecked((int)0xFFFF0000), Pixel(outside, 5, 14));
        }
    }
}
