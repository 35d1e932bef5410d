/*
 * Builds textures shared through static fields: a white placeholder, a filled 32 by 32 disc, and a
 * 256-slot glyph table with a measured width per glyph. Constructing a Factory replaces the white
 * and disc textures each time, while glyphs are loaded only while TextureChars is still null, so
 * only the first construction fills the table. Glyph images come from embedded resources, are
 * turned into white pixels whose opacity follows their darkness, and are measured by
 * ComputeTextureWidth, which FileManager.LoadCustomFont also calls for replacement glyphs. Rescale
 * is a separate nearest-neighbour resize of a Texture.
 */
using System;
using ValraVo.Graphics.Components;
using SharpDepend.Datatypes;
using System.IO;
using ValraVo.Graphics.GUI;
using static SharpDepend.Manager;

namespace ValraVo.Graphics
{
    public class Factory
    {
        /// <summary>
        /// Needed by CreateTextureCircle to register the disc with the display.
        /// </summary>
        BasicGuiManager mGuiManager;

        /// <summary>
        /// Loop counter kept static and passed as the tag, so each decode callback learns which
        /// character slot it fills.
        /// </summary>
        static int s_alphabetic_i = 0;
        /// <summary>
        /// Number of glyph resources found; compared with s_loadingTextures to set
        /// TextureCharsIsLoaded.
        /// </summary>
        static int s_textures;
        /// <summary>
        /// Number of glyphs decoded and stored so far.
        /// </summary>
        static int s_loadingTextures;

        public static RTexture TextureWhite;
        public static RTexture TextureCircle;
        /// <summary>
        /// Indexed by character code, 0 to 255; slots without a resource stay null.
        /// </summary>
        public static RTexture[] TextureChars;
        /// <summary>
        /// Widths in pixels per character code, written by ComputeTextureWidth.
        /// </summary>
        public static int[] TextureCharsWidth;

        public static bool TextureCharsIsLoaded { get; private set; }
        public Factory(BasicGuiManager guiManager)
        {
            mGuiManager = guiManager;

            // The white texture has no BaseTexture; its rectangles keep their default values.
            TextureWhite = RTexture.__Create();
            TextureCircle = CreateTextureCircle(SharpDepend.Datatypes.Color.White);

            InitAlphabetic();
        }

        static void InitAlphabetic()
        {
            if (TextureChars == null)
            {
                TextureChars = new RTexture[256];
                TextureCharsWidth = new int[256];

                // Space gets a 1 by 1 texture and a fixed width of 40 instead of a measured one.
                TextureChars[32] = new RTexture(new Texture(1, 1));
                TextureCharsWidth[32] = 40;

                // This loop leaves codes 0 to 31 empty.
                for (s_alphabetic_i = 33; s_alphabetic_i < 256; s_alphabetic_i++)
                {
                    Stream s = Resources.EmbeddedResources.GetResource(
                        "Images/char_" + s_alphabetic_i + ".png", false);

                    // Missing resources leave the slot null and are not counted.
                    if (s != null)
                    {
                        s_textures++;
                        // This overload calls back before returning, so each glyph is converted
                        // and measured within this loop iteration.
                        ImageEncoderDecoder.LoadTextureSync(s, (texture, index) =>
                            {
                                // A failed decode puts the white texture in the slot and skips
                                // measuring and counting.
                                if(texture == null)
                                {
                                    TextureChars[index] = TextureWhite;
                                    return;
                                }
                                for (int i = texture.Data.Length - 1; i >= 0; i--)
                                {
                                    Color color = new Color(texture.Data[i]);
                                    // Opacity becomes the average darkness of the three channels
                                    // and the colour is forced to white, so dark ink on a light
                                    // background becomes a white glyph that can be tinted.
                                    // Example: black 0,0,0 gives alpha 255, white gives 0, grey
                                    // 128,128,128 gives (127*3)/3 = 127.
                                    color.A = (byte)((System.Byte.MaxValue - color.R + (System.Byte.MaxValue - color.G) + (System.Byte.MaxValue - color.B)) / 3);
                                    color.R = color.G = color.B = System.Byte.MaxValue;
                                    texture.Data[i] = color.PacketSigned;
                                }

                                TextureChars[index] = new RTexture(texture);
                                Factory.ComputeTextureWidth(index, TextureChars[index]);
                                s_loadingTextures++;
                                if (s_textures == s_loadingTextures)
                                {
                                    TextureCharsIsLoaded = true;
                                }
                            }, s_alphabetic_i);
                    }
                }
            }
        }

        /// <summary>
        /// Measures a glyph as the index of the rightmost column holding any pixel with non-zero
        /// alpha, scanning columns 0 to U-1 and rows 0 to V-1, where U and V scale the texture size
        /// by Dimension.X2 and Y2.
        /// </summary>
        public static void ComputeTextureWidth(int i, RTexture target)
        {
            int texture_width = target.BaseTexture.Width;

            double x = target.Dimension.X;
            double x2 = target.Dimension.X2;

            int texture_height = target.BaseTexture.Height;

            double y = target.Dimension.Y;
            double y2 = target.Dimension.Y2;

            // Example: a 32 by 32 texture with X2 = 1 gives U = 32; if the last opaque pixel is in
            // column 20 the width becomes 20, the column index rather than a count.
            int U = ((int)(texture_width * x2));
            int V = ((int)(texture_height * y2));

            int[] pixels = target.BaseTexture.Data;


            for (int x3 = U - 1; x3 >= 0; x3--)
            {
                for (int y3 = V - 1; y3 >= 0; y3--)
                {
                    // Pixels are stored row by row, so column x3 of row y3 sits at x3 + width *
                    // y3.
                    Color color = new Color(pixels[x3 + texture_width * y3]);
                    if (color.A != 0)
                    {
                        TextureCharsWidth[i] = x3;
                        return;
                    }
                }
            }


            // A fully transparent glyph gets 32 only if no width was stored before; an earlier
            // width is kept.
            if (TextureCharsWidth[i] == 0)
                TextureCharsWidth[i] = 32;
        }


        /// <summary>
        /// Fills the disc row by row: for each y from -16 to 15 the half width is floor(sqrt(256 -
        /// y*y)), and x runs from minus that to one less. Example: y = 0 gives 16 and fills 32
        /// pixels, y = -12 gives floor(sqrt(112)) = 10 and fills 20, y = -16 gives 0 and fills
        /// none. Unfilled pixels stay 0.
        /// </summary>
        RTexture CreateTextureCircle(Color color)
        {
            Texture txt = new Texture(32, 32);
            int[] data = new int[32 * 32];

            int radius = 16;
            int xCenter = 16;
            int yCenter = 16;
            for (int y = -radius; y < radius; y++)
            {
                int x = (int)System.Math.Sqrt(radius * radius - y * y);
                for (int x2 = -x; x2 < x; x2++)
                {
                    int a = x2 + xCenter;
                    int b = y + yCenter;

                    data[32 * a + b] = color.PacketSigned;
                }
            }

            txt.Set(32, 32, data);

            // RTexture.Create also registers the texture with the display.
            return RTexture.Create(mGuiManager, txt);
        }

        /// <summary>
        /// Nearest-neighbour resize: each target pixel copies the source pixel at the scaled,
        /// truncated position. Example: 64 wide to 32 wide maps target x = 5 to source x = 10; 32
        /// to 64 maps x = 5 to floor(2.5) = 2.
        /// </summary>
        public Texture Rescale(Texture texture, int width, int height)
        {
            int tWidth = texture.Width;
            int tHeight = texture.Height;
            int[] data = texture.Data;

            int[] newData = new int[width * height];

            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int index = width * y + x;
                    int newx = (int)((float)texture.Width / (float)width * x);
                    int newy = (int)((float)texture.Height / (float)height * y);
                    int index2 = texture.Width * newy + newx;

                    newData[index] = data[index2];
                }
            }
            Texture newTexture = new Texture(0, 0);

            newTexture.Set(width, height, newData);

            return newTexture;
        }
    }
}
