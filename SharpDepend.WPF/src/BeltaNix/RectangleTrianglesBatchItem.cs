/*
 * Holds any triangle mesh for the batch. The Set methods copy the caller's vertices, indices and
 * colours into the item's own lists as flat numbers. The Get methods hand out those lists' backing
 * arrays, with count marking the valid prefix. AddIndices shifts the stored indices by the batch
 * offset into a separate reused array, so the stored indices stay unchanged for the next batch.
 */
using SharpDepend.Datatypes;

namespace BeltaNix
{
    /// <summary>
    /// A triangle list with a colour for each vertex, copied from the caller's lists (which the
    /// caller may reuse at once).
    /// </summary>
    class RectangleTrianglesBatchItem : BatchItem
    {
        private FastStructList<float> mVertices = new FastStructList<float>(64);
        private FastStructList<float> mColors = new FastStructList<float>(64);
        private FastStructList<float> mTexCoords = new FastStructList<float>(64);
        private FastStructList<ushort> mIndices = new FastStructList<ushort>(64);
        /// <summary>
        /// Grows only, so repeated AddIndices calls reuse it, and it may be longer than count.
        /// </summary>
        private ushort[] mMovedIndices = new ushort[0];

        public override int Indices { get { return mIndices.Count; } }

        public void SetVertices(FastStructList<Vector2> vertices)
        {
            mVertices.Clear();
            mTexCoords.Clear();
            for (int i = 0; i < vertices.Count; i++)
            {
                mVertices.Add((float)vertices[i].X);
                mVertices.Add((float)vertices[i].Y);
                // Every vertex gets texture coordinate 0,0, which keeps two texture floats per
                // vertex beside its two position floats.
                mTexCoords.Add(0);
                mTexCoords.Add(0);
            }
        }

        public void SetIndices(FastStructList<ushort> indices)
        {
            mIndices.Clear();
            mIndices.AddRange(indices);
        }

        public void SetColors(FastStructList<Color> colors)
        {
            mColors.Clear();
            for (int i = 0; i < colors.Count; i++)
            {
                Color color = colors[i];
                // Byte channels become floats from 0 to 1: 255 gives 1.0 and 128 gives about
                // 0.502.
                mColors.Add(color.R / 255f);
                mColors.Add(color.G / 255f);
                mColors.Add(color.B / 255f);
                mColors.Add(color.A / 255f);
            }
        }

        public override ushort[] AddIndices(ushort offset, ref int count)
        {
            count = mIndices.Count;
            if (mMovedIndices.Length < count)
                mMovedIndices = new ushort[count];
            for (int i = 0; i < count; i++)
                mMovedIndices[i] = (ushort)(mIndices[i] + offset);
            return mMovedIndices;
        }

        public override float[] GetVertices(ref int count)
        {
            count = mVertices.Count;
            // The backing array can be longer than Count, so callers read only the first count
            // floats.
            return mVertices.mInternalList;
        }

        public override float[] GetColors(ref int count)
        {
            count = mColors.Count;
            return mColors.mInternalList;
        }

        public override float[] GetTextureCoords(ref int count)
        {
            count = mTexCoords.Count;
            return mTexCoords.mInternalList;
        }
    }
}
