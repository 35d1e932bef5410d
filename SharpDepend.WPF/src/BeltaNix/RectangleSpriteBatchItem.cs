/*
 * Builds the draw data of a screen rectangle: four corners, one RGBA colour per corner, four
 * texture corners and six indices for two triangles. The static Quad helpers write into a caller's
 * fixed buffer, set count to the number of entries written and hand the same buffer back, so
 * LineSpriteBatchItem uses them too. Each call overwrites what the previous call on that item
 * returned.
 */
using OpenTK;

namespace BeltaNix
{
    /// <summary>
    /// A rectangle as two triangles over the corners TL, TR, BR, BL, with one colour and the
    /// texture area TexCoordTL..TexCoordBR.
    /// </summary>
    class RectangleSpriteBatchItem : BatchItem
    {
        public Vector2 TexCoordTL;
        public Vector2 TexCoordBR;
        public Vector2 vertexTL;
        public Vector2 vertexTR;
        public Vector2 vertexBR;
        public Vector2 vertexBL;
        public Vector4 Color;

        /// <summary>
        /// Per-item buffers reused by every call and sized for one quad: 6 indices, 4 corners of
        /// X,Y, 4 colours of RGBA and 4 texture corners of X,Y.
        /// </summary>
        private readonly ushort[] mIndices = new ushort[6];
        private readonly float[] mVertices = new float[8];
        private readonly float[] mColors = new float[16];
        private readonly float[] mTexCoords = new float[8];

        public override int Indices { get { return 6; } }

        public override ushort[] AddIndices(ushort offset, ref int count)
        {
            return QuadIndices(mIndices, offset, ref count);
        }

        /// <summary>
        /// Triangles 0-1-2 and 0-2-3 of a quad whose corners go round in order.
        /// </summary>
        internal static ushort[] QuadIndices(ushort[] indices, ushort offset, ref int count)
        {
            // Offset is the index of this quad's first vertex in the batch; with offset 4 the
            // result is 4,5,6,4,6,7. Past 65535 the ushort casts wrap.
            indices[0] = offset;
            indices[1] = (ushort)(offset + 1);
            indices[2] = (ushort)(offset + 2);
            indices[3] = offset;
            indices[4] = (ushort)(offset + 2);
            indices[5] = (ushort)(offset + 3);
            count = 6;
            return indices;
        }

        public override float[] GetVertices(ref int count)
        {
            return QuadVertices(mVertices, vertexTL, vertexTR, vertexBR, vertexBL, ref count);
        }

        internal static float[] QuadVertices(float[] vertices, Vector2 a, Vector2 b, Vector2 c, Vector2 d, ref int count)
        {
            vertices[0] = a.X; vertices[1] = a.Y;
            vertices[2] = b.X; vertices[3] = b.Y;
            vertices[4] = c.X; vertices[5] = c.Y;
            vertices[6] = d.X; vertices[7] = d.Y;
            count = 8;
            return vertices;
        }

        public override float[] GetColors(ref int count)
        {
            return QuadColors(mColors, Color, ref count);
        }

        internal static float[] QuadColors(float[] colors, Vector4 color, ref int count)
        {
            // The same colour is written once for each of the four corners, giving 16 floats.
            for (int i = 0; i < 16; i += 4)
            {
                colors[i] = color.X;
                colors[i + 1] = color.Y;
                colors[i + 2] = color.Z;
                colors[i + 3] = color.W;
            }
            count = 16;
            return colors;
        }

        public override float[] GetTextureCoords(ref int count)
        {
            // Texture corners follow the vertex order TL, TR, BR, BL; with TL (0,0) and BR (1,1)
            // this gives 0,0 1,0 1,1 0,1.
            return QuadVertices(mTexCoords, TexCoordTL, new Vector2(TexCoordBR.X, TexCoordTL.Y), TexCoordBR, new Vector2(TexCoordTL.X, TexCoordBR.Y), ref count);
        }
    }
}
