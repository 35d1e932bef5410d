/*
 * Wraps a Texture with two rectangles: Dimension in fractions of the texture and Dimension2 in
 * pixels. A plain texture covers 0 to 1 and its full pixel size. A packed entry maps its fractions
 * to pixels with a one-pixel inset.
 */
using SharpDepend.Datatypes;
using ValraVo.Graphics.GUI;

namespace ValraVo.Graphics
{
    public class RTexture
    {
        Texture _BaseTexture;
        public Vector4 Dimension;
        public Vector4 Dimension2;

        public Texture BaseTexture
        {
            get
            {
                return _BaseTexture;
            }
            set
            {
                _BaseTexture = value;
            }
        }

        /// <summary>
        /// Registers the texture with the display without checking whether it is already there,
        /// unlike FileManager.LoadToGraphicsDisplay.
        /// </summary>
        public static RTexture Create(BasicGuiManager manager, Texture texture)
        {
            RTexture res = new RTexture(texture);

            manager.Display.RegisterTexture(texture);

            return res;
        }

        /// <summary>
        /// Leaves BaseTexture null and both rectangles at their defaults; Factory uses it for its
        /// white texture.
        /// </summary>
        internal static RTexture __Create()
        {
            return new RTexture();
        }
        RTexture()
        {
        }

        public RTexture(Texture texture)
        {
            BaseTexture = texture;

            Dimension.X = 0;
            Dimension.Y = 0;
            Dimension.X2 = 1;
            Dimension.Y2 = 1;

            Dimension2.X = 0;
            Dimension2.Y = 0;
            Dimension2.Width = texture.Width;
            Dimension2.Height = texture.Height;
        }
        public RTexture(PackedTexture texture)
        {
            BaseTexture = texture.Texture.BaseTexture;

            Dimension = texture.Dimension;

            // The pixel rectangle shrinks by one pixel on every side. Example: a 512-pixel-wide
            // atlas with X = 0.25 and X2 = 0.125 gives X = 128 + 1 = 129 and Width = 64 - 2 = 62.
            Dimension2.X = ((int)(texture.Texture.BaseTexture.Width * Dimension.X)) + 1;
            Dimension2.Y = ((int)(texture.Texture.BaseTexture.Height * Dimension.Y)) + 1;

            Dimension2.Width = ((int)(texture.Texture.BaseTexture.Width * Dimension.X2)) - 2;
            Dimension2.Height = ((int)(texture.Texture.BaseTexture.Height * Dimension.Y2)) - 2;
        }
    }
}
