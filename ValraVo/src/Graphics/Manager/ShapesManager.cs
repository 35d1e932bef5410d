/*
 * Collects 2D shapes as triangles in three parallel lists: one vertex position and one colour per
 * vertex, plus ushort indices. It submits them all in a single DrawTriangles call. BeginDraw
 * empties the lists, the draw methods append to them, and EndDraw sends them to the device given
 * through SetGraphicsDevice, which must be set before EndDraw runs. Without BeginDraw between
 * frames, shapes keep accumulating. Indices are ushort, so vertex positions past 65535 wrap
 * around.
 */
using System;
using System.Linq;
using SharpDepend;
using SharpDepend.Datatypes;

namespace ValraVo.Graphics.Manager
{
    public class ShapesManager
    {
        IGraphicsDevice mDevice;
        public void SetGraphicsDevice(IGraphicsDevice device)
        {
            mDevice = device;
        }

        FastStructList<Vector2> mVertices = new FastStructList<Vector2>();
        FastStructList<ushort> mIndices = new FastStructList<ushort>();
        FastStructList<Color> mColors = new FastStructList<Color>();

        public void BeginDraw()
        {
            mVertices.Clear();
            mIndices.Clear();
            mColors.Clear();
        }

        /// <summary>
        /// Radius 10 draws a disc of radius 8, since the drawn radius is radian minus 2 with a
        /// floor of 1. The center vertex sits at firstIndex and rim point k at firstIndex + 1 + k.
        /// 25 rim points are added, the last at angle 2π on top of the first, giving 26 vertices.
        /// </summary>
        public void DrawSimpleCircle(double centerX, double centerY, double radian, Color innerColor, Color outerColor)
        {
            var center = new Vector2(centerX, centerY);
            var firstIndex = mVertices.Count;
            var innerRadius = Math.Max(1, radian - 2);
            var radius = Math.Max(1, radian);
            mVertices.Add(center);
            mColors.Add(innerColor);
            var totalCirclePoints = 24;
            for (int i = 0; i < (totalCirclePoints + 1); i++)
            {
                // Steps of 2π / 24, i.e. 15 degrees; sine drives x and cosine drives y, so rim
                // point 0 lies at center plus (0, innerRadius).
                var angle = 2 * Math.PI / totalCirclePoints * i;
                var nextX = Math.Sin(angle) * innerRadius;
                var nextY = Math.Cos(angle) * innerRadius;
                var point = new Vector2(nextX, nextY) + center;
                mVertices.Add(point);
                mColors.Add(outerColor);
                if (i != 0)
                {
                    mIndices.Add((ushort)(firstIndex));
                    mIndices.Add((ushort)( i - 1 + firstIndex));
                    mIndices.Add((ushort)(i + firstIndex));
                }
            }
            // Closes the fan with the center, rim point 0 at firstIndex + 1 and the vertex at
            // firstIndex + 24.
            mIndices.Add((ushort)(firstIndex));
            mIndices.Add((ushort)(1 + firstIndex));
            mIndices.Add((ushort)(totalCirclePoints + firstIndex));
        }

        /// <summary>
        /// Draws a disc in colorFill of radius radian minus 2, with a floor of 1, then a ring from
        /// that disc out to radius + 1 in color. Radian 10 gives a fill of radius 8 and a ring out
        /// to 11. Adds 51 vertices in all.
        /// </summary>
        public void DrawFilledCircle(double centerX, double centerY, double radian, Color colorFill, Color color)
        {
            var center = new Vector2(centerX, centerY);
            var firstIndex = mVertices.Count;
            var innerRadius = Math.Max(1, radian - 2);
            var radius = Math.Max(1, radian);
            mVertices.Add(center);
            mColors.Add(colorFill);
            var totalCirclePoints = 24;
            for (int i = 0; i < (totalCirclePoints + 1); i++)
            {
                var angle = 2 * Math.PI / totalCirclePoints * i;
                var nextX = Math.Sin(angle) * innerRadius;
                var nextY = Math.Cos(angle) * innerRadius;
                var point = new Vector2(nextX, nextY) + center;
                mVertices.Add(point);
                mColors.Add(colorFill);
                if (i != 0)
                {
                    mIndices.Add((ushort)(firstIndex));
                    mIndices.Add((ushort)(i - 1 + firstIndex));
                    mIndices.Add((ushort)(i + firstIndex));
                }
            }
            mIndices.Add((ushort)(firstIndex));
            mIndices.Add((ushort)(1 + firstIndex));
            mIndices.Add((ushort)(totalCirclePoints + firstIndex));

            // The outer ring's vertices follow the 26 disc vertices.
            var secoundCircleIndex = mVertices.Count;

            for (int i = 0; i < (totalCirclePoints + 1); i++)
            {
                var angle = 2 * Math.PI / totalCirclePoints * i;
                var nextX = Math.Sin(angle) * (radius + 1);
                var nextY = Math.Cos(angle) * (radius + 1);
                var point = new Vector2(nextX, nextY) + center;
                mVertices.Add(point);
                mColors.Add(color);
                if (i != 0)
                {
                    // Each step adds two triangles joining outer points i - 1 and i to inner
                    // vertices firstIndex + i and firstIndex + i + 1, so inner corners carry
                    // colorFill and outer corners carry color.
                    mIndices.Add((ushort)(i - 1 + secoundCircleIndex));
                    mIndices.Add((ushort)(i + secoundCircleIndex));
                    mIndices.Add((ushort)(i + firstIndex));
                    mIndices.Add((ushort)(i + secoundCircleIndex));
                    mIndices.Add((ushort)(i + firstIndex));
                    mIndices.Add((ushort)(i + 1 + firstIndex));
                }
            }
        }

        public void DrawLine(double x1, double y1, double x2, double y2, Color color)
        {
            DrawLine(x1, y1, x2, y2, color, 1.5);
        }

        /// <summary>
        /// Draws the segment as a quad reaching thickness to each side, so the default 1.5 gives a
        /// band 3 wide.
        /// </summary>
        public void DrawLine(double x1, double y1, double x2, double y2, Color color, double thickness)
        {
            Vector2 vec = new Vector2(x1, y1);
            Vector2 vec2 = new Vector2(x1, y1);
            Vector2 vec3 = new Vector2(x2, y2);
            Vector2 vec4 = new Vector2(x2, y2);
            // Starts with both corners at each end; CalculateLine pushes one of each pair to each
            // side of the line.
            CalculateLine(ref vec, ref vec2, ref vec3, ref vec4, thickness);

            int count = mVertices.Count;
            mVertices.Add(vec);
            mVertices.Add(vec2);
            // Corners are stored in the order tl, bl, br, tr around the quad, so triangles (0, 1,
            // 2) and (2, 3, 0) cover it.
            mVertices.Add(vec4);
            mVertices.Add(vec3);
            mIndices.Add((ushort)count);
            mIndices.Add((ushort)(1 + count));
            mIndices.Add((ushort)(2 + count));
            mIndices.Add((ushort)(2 + count));
            mIndices.Add((ushort)(3 + count));
            mIndices.Add((ushort)count);
            mColors.Add(color);
            mColors.Add(color);
            mColors.Add(color);
            mColors.Add(color);
        }

        private static void CalculateLine(ref Vector2 tl, ref Vector2 bl, ref Vector2 tr, ref Vector2 br, double thickness)
        {
            var dx = tr.X - tl.X;
            // The offset (sin angle, cos angle) is a unit vector perpendicular to the line. For
            // (0, 0) to (10, 0) with thickness 1 the angle is 0, giving corners (0, 1), (0, -1),
            // (10, 1) and (10, -1).
            var angle = -Math.Atan2(tr.Y - tl.Y, dx);

            tl.X += (float)(Math.Sin(angle) * thickness);
            tl.Y += (float)(Math.Cos(angle) * thickness);

            bl.X -= (float)(Math.Sin(angle) * thickness);
            bl.Y -= (float)(Math.Cos(angle) * thickness);

            tr.X += (float)(Math.Sin(angle) * thickness);
            tr.Y += (float)(Math.Cos(angle) * thickness);

            br.X -= (float)(Math.Sin(angle) * thickness);
            br.Y -= (float)(Math.Cos(angle) * thickness);
        }

        public void EndDraw()
        {
            // The lists are not cleared here; the next BeginDraw does that.
            mDevice.DrawTriangles(mVertices, mIndices, mColors);
        }
    }
}
