using System.IO;
using System.Text;
using SharpDepend;

namespace SharpDepend.Storage.DataFormats
{
    /// <summary>
    /// SimpleC2 is a simple formatting system simular to a C-written organized ini file. 
    /// </summary>
    public class SimpleC2 : IDataFormat
    {
        public override void Load(CustomNode headNodeToLoadTo)
        {
            LoadScope(mFile, 0, headNodeToLoadTo);
        }

        const string TAB = "\t"; 
        /// <summary>
        /// Writes "[name]" and "{" lines, then "name = value;" lines and child scopes one tab
        /// deeper, and closes with "}". Every line ends in \r\n.
        /// </summary>
        public override void Save(CustomNode headNodeToSaveFrom)
        {
            WriteScopeStart(mFile, headNodeToSaveFrom, 0);
            WriteScopeContent(mFile, headNodeToSaveFrom, 0);
            WriteScopeEnd(mFile, 0);
        }

        /// <summary>
        /// Expects the stream.Position to indicate where [ is.
        /// </summary>
        /// <param name="stream"></param>
        void LoadScope(Stream stream, long position, CustomNode toNode)
        {
            // FindNext and FindAnyChar return the offset one past the matched byte. That makes
            // name_start the first name byte and name_end - 1 the offset of ']'.
            stream.Position = position;

            // Advance to the actual name, since we require the '[' character.
            long name_start = FindNext(stream, (byte)'[');
            long name_end = FindNext(stream, (byte)']');

            // The name for the new node, to create is name_start to name_end.
            toNode.Name = ReadRange(stream, name_start, name_end - 1);

            // The stream is left just after '{', where member scanning begins.
            FindNext(stream, (byte)'{');

            // Once we all ways load to sub nodes so we need to stop when encounter the node closing "}".
            while (true)
            {
                byte c;
                // '}' ends this node, '[' starts a child node, and anything else starts a
                // property. Each branch leaves the stream just past what it consumed.
                long result = FindAnyChar(stream, out c);

                // Check if its the end of the asset loading.
                if (c == ((byte)'}'))
                    break;

                // is it a new node to load before we have loaded all sub nodes 
                // to the current one?
                if (c == ((byte)'['))
                {
                   // result - 1 is the offset of '[' itself, so the child's LoadScope finds it
                   // again.
                   LoadScope(stream, result - 1, new CustomNode(toNode));
                    continue;
                }

                // Always load to the current node.
                LoadProperty(stream, result - 1, toNode);
            }
        }

        void LoadProperty(Stream stream, long position, CustomNode toNode)
        {
            stream.Position = position;

            // The property ends at the first ';', so a value cannot contain ';'.
            long semicolon_position = FindNext(stream, (byte)';');

            string data_string = ReadRange(stream, position, semicolon_position);

            // Get the name and value of the data set.
            int equals_index = data_string.IndexOf('=');
            // Remove starting spaces and ending spaces.
            string data_name = data_string.Substring(0, equals_index).TrimEnd();
            // data_string ends with ';' because the range runs one past it. The -2 drops that ';'
            // together with the '='. For "a = 5;" the name is "a" and the value is "5". Trailing
            // spaces before ';' stay in the value, and text without '=' makes Substring throw.
            string data = data_string.Substring(equals_index + 1, data_string.Length - (equals_index + 2)).TrimStart();

            toNode.AddProperty(new Property(data_name, data));
        }

        const byte c_slash_n = (byte)'\n';
        const byte c_slash_r = (byte)'\r';
        const byte c_space = (byte)' ';
        const byte c_tab = (byte)'\t';
        /// <summary>
        /// Finds the next character that is not white space.
        /// </summary>
        /// <param name="stream"></param>
        /// <returns>-1 if not found (EOF).</returns>
        static long FindAnyChar(Stream stream, out byte c)
        {
            c = 0;
            long position = stream.Position;
            long length = stream.Length;
            // position rises by one per ReadByte, so it always equals stream.Position after the
            // read.
            while (position != length)
            {
                position++;
                int value = stream.ReadByte();
                switch (value)
                {
                    // Skip white spaces.
                    case c_slash_n:
                    case c_slash_r:
                    case c_space:
                    case c_tab:
                        break;

                    // This is a char we are interested in.
                    default:
                        c = (byte)value;
                        return position;

                }
            }
            return -1;
        }


        /// <summary>
        /// Finds the next occurrence of a character.
        /// </summary>
        /// <param name="stream"></param>
        /// <returns>-1 if not found (EOF).</returns>
        static long FindNext(Stream stream, byte c)
        {
            long position = stream.Position;
            long length = stream.Length;
            while (position != length)
            {
                position++;
                int value = stream.ReadByte();
                if (value == c)
                    return position;
            }
            return -1;
        }

        /// <summary>
        /// Finds the next occurrence of either of two characters.
        /// </summary>
        /// <param name="stream"></param>
        /// <returns>-1 if not found (EOF).</returns>
        static long FindNext(Stream stream, byte c1, byte c2, out byte cResult)
        {
            cResult = 0;
            byte value = 0;
            long position = stream.Position;
            long length = stream.Length;
            while (position != length)
            {
                position++;
                value = (byte)stream.ReadByte();
                if (value == c1)
                {
                    cResult = c1;
                    return position;
                }
                if (value == c2)
                {
                    cResult = c2;
                    return position;
                }
            }
            return -1;
        }

        static string ReadRange(Stream stream, long startIndex, long endIndex)
        {
            // endIndex is exclusive. The bytes are decoded as UTF-8, the same encoding Write uses.
            int length = (int)(endIndex - startIndex);
            byte[] byte_data = new byte[length];
            stream.Position = startIndex;
            stream.Read(byte_data, 0, length);
            return System.Text.Encoding.UTF8.GetString(byte_data, 0, byte_data.Length);
        }

        void Write(Stream stream, string data)
        {
            byte[] byte_data = Encoding.UTF8.GetBytes(data);
            stream.Write(byte_data, 0, byte_data.Length);
        }

        void WriteTabs(Stream stream, int sub_index)
        {

            for (int i = 0; i < sub_index; i++)
            {
                Write(stream, TAB);
            }

        }
        /// <summary>
        /// subIndex is the tab depth. Properties sit one tab deeper than their bracket lines.
        /// </summary>
        void WriteScopeStart(Stream stream, CustomNode node, int subIndex)
        {
            WriteTabs(stream, subIndex);

            Write(stream, "[");
            Write(stream, node.Name);
            Write(stream, "]\r\n");

            WriteTabs(stream, subIndex);
            Write(stream, "{\r\n");
        }

        void WriteScopeContent(Stream stream, CustomNode node, int subIndex)
        {
            
            // Properties are written before child nodes. The loader accepts either order.
            for (int i = 0; i < node.Properties.Count; i++)
            {
                WriteTabs(stream, subIndex + 1);

                Write(stream, node.Properties[i].Name);
                Write(stream, " = ");
                // Names and values are written unescaped, so a ';' in a value or an '=' in a name
                // would split differently on load.
                Write(stream, node.Properties[i].Value);
                Write(stream, ";\r\n");

                
            }

            for (int i = 0; i < node.Nodes.Count; i++)
            {
                WriteScopeStart(stream, node.Nodes[i], subIndex + 1);
                WriteScopeContent(stream, node.Nodes[i], subIndex + 1);
                WriteScopeEnd(stream, subIndex + 1);
            }

        }

        void WriteScopeEnd(Stream stream, int subIndex)
        {
            WriteTabs(stream, subIndex);

            Write(stream, "}\r\n");
        }
    }
}
