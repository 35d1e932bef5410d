using System;
using SharpDepend.Datatypes;
using ValraVo.Graphics.GUI;

namespace ValraVo.Graphics.Components
{
    /// <summary>
    /// A panel showing a texture of its own that the caller paints pixel by pixel. Edits between
    /// BeginEdit and EndEdit are announced to the device at EndEdit.
    /// </summary>
    public class TexturePanel : Panel
    {
        const int DEFAULT_TEXTURE_SIZE = 128;

        private Texture m_texture;

        public int TextureWidth { get { return m_texture.Width; } }
        public int TextureHeight { get { return m_texture.Height; } }

        /// <summary>
        /// The texture's own pixels, row by row (index = y * TextureWidth + x), as Color.PacketSigned.
        /// </summary>
        public int[] ManipulateTexturePixels { get { return m_texture.Data; } }

        public TexturePanel(BasicGuiManager engineCore)
            : this(engineCore, false)
        {
        }

        public TexturePanel(BasicGuiManager engineCore, bool isPart)
            : this(engineCore, DEFAULT_TEXTURE_SIZE, DEFAULT_TEXTURE_SIZE, isPart)
        {
        }

        public TexturePanel(BasicGuiManager engineCore, int textureWidth, int textureHeight, bool isPart)
            : base(engineCore, isPart)
        {
            m_texture = new Texture(textureWidth, textureHeight);
            Texture = RTexture.Create(engineCore, m_texture);
        }

        public void BeginEdit()
        {
            m_texture.BeginUpdate();
        }

        public void EndEdit()
        {
            m_texture.EndUpdate();
        }

        /// <summary>
        /// Sets every pixel to 0 (transparent).
        /// </summary>
        public void Clear()
        {
            Array.Clear(m_texture.Data, 0, m_texture.Data.Length);
        }

        /// <summary>
        /// Fills from (x1, y1) up to, but not including, (x2, y2); parts outside the texture are cut.
        /// </summary>
        public void DrawRectangle(int x1, int y1, int x2, int y2, Color color)
        {
            int width = m_texture.Width;
            int[] data = m_texture.Data;
            x1 = Math.Max(0, x1);
            y1 = Math.Max(0, y1);
            x2 = Math.Min(width, x2);
            y2 = Math.Min(m_texture.Height, y2);

            for (int y = y1; y < y2; y++)
            {
                for (int x = x1; x < x2; x++)
                {
                    data[y * width + x] = color.PacketSigned;
                }
            }
        }

        /// <summary>
        /// Draws a one pixel line from (x1, y1) to (x2, y2), both ends included; points outside the
        /// texture are skipped.
        /// </summary>
        public void DrawLine(int x1, int y1, int x2, int y2, Color color)
        {
            int dx = Math.Abs(x2 - x1);
            int dy = -Math.Abs(y2 - y1);
            int stepX = x1 < x2 ? 1 : -1;
            int stepY = y1 < y2 ? 1 : -1;
            int error = dx + dy;

            while (true)
            {
                if (x1 >= 0 && y1 >= 0 && x1 < m_texture.Width && y1 < m_texture.Height)
                {
                    m_texture.Data[y1 * m_texture.Width + x1] = color.PacketSigned;
                }
                if (x1 == x2 && y1 == y2)
                {
                    break;
                }
                int error2 = 2 * error;
                if (error2 >= dy)
                {
                    error += dy;
                    x1 += stepX;
                }
                if (error2 <= dx)
                {
                    error += dx;
                    y1 += stepY;
                }
            }
        }
    }
}
