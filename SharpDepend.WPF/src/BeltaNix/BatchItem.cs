using SharpDepend.Datatypes;

namespace BeltaNix
{
    /// <summary>
    /// One queued draw of OpenGLRendererShared, as triangles: flat streams of 2 floats a vertex
    /// position, 4 a colour and 2 a texture coordinate, and the indices into them.
    /// </summary>
    abstract class BatchItem
    {
        public int Depth { get; set; }
        public Texture Texture { get; set; }
        public int TextureID { get; set; }

        /// <summary>
        /// How many indices AddIndices gives.
        /// </summary>
        public abstract int Indices { get; }

        /// <summary>
        /// The item's indices moved by offset, the index of its first vertex in the frame's
        /// vertex stream; count gets the number of indices.
        /// </summary>
        public abstract ushort[] AddIndices(ushort offset, ref int count);
        public abstract float[] GetVertices(ref int count);
        public abstract float[] GetColors(ref int count);
        public abstract float[] GetTextureCoords(ref int count);
    }
}
