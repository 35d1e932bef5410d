/*
 * Loads images by name into RTextures and registers them with the GUI manager's display, caching
 * both RTextures and copied pixel arrays in static dictionaries shared by every FileManager. Names
 * are opened as embedded resources first and as files second. LoadTexture2 is the main path; it
 * answers from the cache unless IgnoreNextCacheCheck was called just before, and falls back to
 * Factory.TextureWhite when loading fails, so Factory must be constructed before use. Packed
 * atlases and custom font glyphs go through the same path and write into the cache and into
 * Factory's static glyph table.
 */
using SharpDepend;
using SharpDepend.Classes.ProfileredDatatypes.Collections.Generic;
using SoundEngine3.Debug;
using Log = SoundEngine3.Debug.Log;
using System;
using System.Collections.Generic;
using System.IO;
using ValraVo.Graphics.V2;
using ValraVo.Graphics.GUI;

namespace ValraVo.Graphics
{
    public class FileManager
    {
        /// <summary>
        /// Pixel copy with its size, as stored in CachedTexturePixels.
        /// </summary>
        struct PixelInfo
        {
            public int[] Pixels;
            public int Width, Height;
            public PixelInfo(int[] pixels, int width, int height)
            {
                this.Pixels = pixels;
                this.Width = width;
                this.Height = height;
            }
        }

        /// <summary>
        /// Keys are names as LoadTexture2 rewrote them, with backslashes, plus entry names from
        /// packed atlases as written in the atlas file.
        /// </summary>
        static PDictionary<string, RTexture> CachedTextures =
            new PDictionary<string, RTexture>("CachedTextures", null);
        static PDictionary<string, PixelInfo> CachedTexturePixels =
            new PDictionary<string, PixelInfo>("CachedTexturePixels", null);

        /// <summary>
        /// One-shot flag: the next LoadTexture2 call on this instance reloads from source instead
        /// of using the cache, and every call clears it.
        /// </summary>
        bool m_ignoreNextCacheCheck;
        BasicGuiManager mGuiManager;

        public FileManager(BasicGuiManager guiManager)
        {
            mGuiManager = guiManager;
        }

        /// <summary>
        /// Returns a cached pixel array when one exists, otherwise copies the pixels of the cached
        /// RTexture or of a freshly decoded image, caches the copy and returns it. Later calls hand
        /// back the same array object, so callers share it.
        /// </summary>
        public int[] GetPixels(string filename, ref int width, ref int height)
        {
            if (CachedTexturePixels.ContainsKey(filename))
            {
                width = CachedTexturePixels[filename].Width;
                height = CachedTexturePixels[filename].Height;
                return CachedTexturePixels[filename].Pixels;
            }
            else
            {
                SharpDepend.Datatypes.Texture texture = null;
                // filename is used as given, without the separator rewrite of LoadTexture2, so a
                // texture cached there is found here only under the backslash form.
                if (CachedTextures.ContainsKey(filename))
                {
                    texture = CachedTextures[filename].BaseTexture;
                }
                else
                {
                    try
                    {
                        var stream = GetStream(filename);

                        texture = ImageEncoderDecoder.LoadTextureSync(stream);

                        stream.Dispose();
                    }
                    catch (Exception e)
                    {
                        // Exceptions while opening or decoding are rethrown as
                        // FileNotFoundException carrying the name.
                        throw new System.IO.FileNotFoundException(filename, e);
                    }
                }

                // A copy, so changes to the returned array do not reach the texture.
                int[] pixels = new int[texture.Width * texture.Height];

                for (int i = texture.Data.Length - 1; i >= 0; i--)
                {
                    pixels[i] = texture.Data[i];
                }

                CachedTexturePixels.Add(filename, new PixelInfo(pixels, texture.Width, texture.Height));

                width = texture.Width;
                height = texture.Height;

                return pixels;
            }
        }
        /// <summary>
        /// Drops only the pixel copy; the RTexture cache is left as it is. Throws if nothing was
        /// cached under the name.
        /// </summary>
        public void RemovePixels(string filename)
        {
            if (CachedTexturePixels.ContainsKey(filename))
            {
                CachedTexturePixels.Remove(filename);
                return;
            }
            throw new Exception("File '" + filename + "' has not been stored as a ´cached texture pixels.");
        }

        #region Packed textures
        /// <summary>
        /// Caches every entry of the atlas under its own name; each name maps to the one atlas
        /// RTexture, while the entry's region stays on the PackedTexture.
        /// </summary>
        public void LoadPackedTexture(string ruv_filename)
        {
            PackedTextures packedTextures = new PackedTextures(this, ruv_filename);

            foreach (var pt in packedTextures.PackedTexturesList)
            {
                CachedTextures.Add(pt.Filename, pt.Texture);
            }
        }

        /// <summary>
        /// Overrides glyphs and the white texture with files from Content/UI/images; needs a
        /// constructed Factory because it writes into Factory.TextureChars.
        /// </summary>
        public void LoadCustomFont()
        {
            for (int i = 0; i < 256; i++)
            {
                string fileName = "Content/UI/images/char_" + i + ".png";

                RTexture texture = LoadTexture2(fileName);
                // LoadTexture2 returns TextureWhite on failure, so a missing file keeps the
                // existing glyph. Replacement glyphs are used as decoded, without the
                // darkness-to-alpha step of Factory.InitAlphabetic.
                if (texture != Factory.TextureWhite)
                {
                    Factory.TextureChars[i] = texture;
                    Factory.ComputeTextureWidth(i, texture);
                }

            }

            string white = "Content/UI/images/white.png";

            var txWhite = LoadTexture2(white);

            // On failure LoadTexture2 returns the current TextureWhite, so the assignment then
            // changes nothing.
            if (txWhite != null)
            {
                Factory.TextureWhite = txWhite;
            }


        }
        #endregion

        public RTexture LoadTexture2(string filename)
        {
            // Separators become backslashes before the cache lookup, so a/b.png and a\b.png share
            // one entry.
            filename = filename.Replace('/', '\\');
            // NULL names the white placeholder.
            if (filename.Equals("NULL"))
            {
                LoadToGraphicsDisplay(Factory.TextureWhite.BaseTexture);
                return Factory.TextureWhite;
            }

            // A cached texture is registered with the display again if the display no longer holds
            // it.
            if (m_ignoreNextCacheCheck == false && CachedTextures.ContainsKey(filename))
            {
                m_ignoreNextCacheCheck = false;
                LoadToGraphicsDisplay(CachedTextures[filename].BaseTexture);
                return CachedTextures[filename];
            }
            else
            {
                m_ignoreNextCacheCheck = false;
                try
                {
                    Stream stream = GetStream(filename);

                    var texture = ImageEncoderDecoder.LoadTextureSync(stream);

                    stream.Dispose();

                    // When the cache check was skipped, the old entry is replaced by the new load.
                    if (CachedTextures.ContainsKey(filename))
                    {
                        CachedTextures.Remove(filename);
                    }

                    RTexture rtexture = RTexture.Create(mGuiManager, texture);
                    CachedTextures.Add(filename, rtexture);

                    LoadToGraphicsDisplay(rtexture.BaseTexture);

                    return rtexture;
                }
                catch (Exception e)
                {
                    // Failures are logged and not cached, so the next call tries the source again.
                    Log.Error(null, "Could not load texture. '" + e.Message + "'");
                    LoadToGraphicsDisplay(Factory.TextureWhite.BaseTexture);
                    return Factory.TextureWhite;
                }

            }
        }

        /// <summary>
        /// Registers only textures the display does not hold yet; null is ignored.
        /// </summary>
        void LoadToGraphicsDisplay(SharpDepend.Datatypes.Texture texture)
        {
            if (texture != null)
            {
                if (mGuiManager.Display.ContainsTexture(texture) == false)
                    mGuiManager.Display.RegisterTexture(texture);
            }
        }

        /// <summary>
        /// Embedded resource first; only when none exists is the name opened through the platform
        /// file manager.
        /// </summary>
        static Stream GetStream(string filename)
        {
            var s = Resources.EmbeddedResources.GetResource(filename);

            if(s == null)
                s = SharpDepend.Manager.FileManager.OpenFile(filename);

            return s;
        }

        public void IgnoreNextCacheCheck()
        {
            m_ignoreNextCacheCheck = true;
        }
    }
}
