/*
 * Reads an atlas description file whose first property names the atlas image, which is loaded
 * through FileManager.LoadTexture2. Each node becomes a PackedTexture named after the node,
 * sharing the atlas RTexture and carrying its own region. FileManager.LoadPackedTexture then puts
 * every entry into the texture cache, and GetTexture finds entries by part of their name.
 */
using SharpDepend.Classes.ProfileredDatatypes.Collections.Generic;
using SharpDepend.Datatypes;
using static SharpDepend.Manager;
using SharpDepend.Storage;
using SharpDepend.Storage.DataFormats;
using System;
using System.IO;
using System.Linq;

namespace ValraVo.Graphics
{
    public class PackedTextures
    {
        public RTexture Texture;
        public PList<PackedTexture> PackedTexturesList;
        
        public PackedTextures(FileManager fileManager, string filename)            
        {
            PackedTexturesList = new SharpDepend.Classes.ProfileredDatatypes.Collections.Generic.PList<PackedTexture>("Packed textures", this);
            CustomNodeFile cnf = new CustomNodeFile(new SimpleC2());

            // The using block closes the file even when parsing throws.
            using (Stream fileStream = SharpDepend.Manager.FileManager.OpenFile(filename))
            {
                cnf.Load(fileStream);
            }
            
            // Throws if the file has no properties.
            string targetFileName = cnf.Properties[0].Value;

            Texture = fileManager.LoadTexture2(targetFileName);

            for (int i = 0; i < cnf.Nodes.Count; i++)
            {
                PackedTexture pt = new PackedTexture();

                var node = cnf.Nodes[i];
                pt.Filename = node.Name;

                pt.Texture = Texture;

                pt.Dimension.X = node.GetPropertyValue<float>("X");
                pt.Dimension.Y = node.GetPropertyValue<float>("Y");

                // Width and Height go into X2 and Y2; RTexture(PackedTexture) multiplies these by
                // the atlas pixel size, so they act as fractions of it.
                pt.Dimension.X2 = node.GetPropertyValue<float>("Width");
                pt.Dimension.Y2 = node.GetPropertyValue<float>("Height");

                PackedTexturesList.Add(pt);
            }

        }

        /// <summary>
        /// Returns the atlas RTexture of the first entry whose name contains the text, or null;
        /// since all entries share one RTexture the result is the same for any match, and an empty
        /// string matches the first entry.
        /// </summary>
        public RTexture GetTexture(string contains)
        {
            for (int i = 0; i < PackedTexturesList.Count; i++)
            {
                if (PackedTexturesList[i].Filename.Contains(contains))
                {
                    return PackedTexturesList[i].Texture;
                }
            }

            return null;
        }
    }
}
