using OpenTK;

namespace BeltaNix
{
    /// <summary>
    /// A line from Start to Stop drawn as a quad one unit wide, half on each side of the line.
    /// </summary>
    class LineSpriteBatchItem : BatchItem
    {
        public Vector4 Color;
        public Vector2 Start;
        public Vector2 Stop;

        private readonly ushort[] mIndices = new ushort[6];
        private readonly float[] mVertices = new float[8];
        private readonly float[] mColors = new float[16];
        private readonly float[] mTexCoords = new float[8];

        public override int Indices { get { return 6; } }

        public override ushort[] AddIndices(ushort offset, ref int count)
        {
            return RectangleSpriteBatchItem.QuadIndices(mIndices, offset, ref count);
        }

        public override float[] GetVertices(ref int count)
        {
            Vector2 direction = Stop - Start;
            float length = direction.Length;
            // A line of no length still covers one unit, drawn along X.
            if (length == 0)
            {
                direction = new Vector2(1, 0);
                length = 1;
            }
            Vector2 side = new Vector2(-direction.Y, direction.X) * (0.5f / length);
            Vector2 stop = Start + direction;
            return RectangleSpriteBatchItem.QuadVertices(mVertices, Start + side, stop + side, stop - side, Start - side, ref count);
        }

        public override float[] GetColors(ref int count)
        {
            return RectangleSpriteBatchItem.QuadColors(mColors, Color, ref count);
        }

        public override float[] GetTextureCoords(ref int count)
        {
            count = 8;
            return mTexCoords;
        }
    }
}
