/*
 * Texture paired with its source file name and a Vector4 dimension.
 */
using System;
using SharpDepend.Datatypes;

namespace ValraVo.Graphics
{
    public struct PackedTexture
    {
        public String Filename;
        public Vector4 Dimension;
        public RTexture Texture;
    }
}
