/*
 * Reads the table directory at the start of a big-endian sfnt font stream, the layout of TrueType
 * and OpenType files: version, table count and search fields, then a tag, checksum, offset and
 * length for each table. LoadFont rewinds the stream, collects the tags into a set and returns
 * null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace SharpDepend.Classes
{
    public class FontReader
    {
        public Font LoadFont(Stream stream)
        {
            // Setting Position needs a seekable stream; the header is always read from byte 0.
            stream.Position = 0;

            float version = ReadFixed(stream);
            UInt16 numTables = ReadUShort(stream);
            UInt16 searchRange = ReadUShort(stream);
            UInt16 enterSelector = ReadUShort(stream);
            UInt16 rangeShift = ReadUShort(stream);

            HashSet<string> Tags = new HashSet<string>();
            for (int i = 0; i < numTables; i++)
            {
                UInt32 tag = ReadULong(stream);
                // ReadULong reversed the tag's bytes, and GetBytes on a little-endian machine
                // reverses them back, so the string holds the four tag characters in file order.
                string tg = Encoding.UTF8.GetString(BitConverter.GetBytes(tag), 0, 4);
                UInt32 checksum = ReadULong(stream);
                UInt32 offset = ReadULong(stream);
                UInt32 length = ReadULong(stream);
                Tags.Add(tg);
            }

            return null;
        }

        private float ReadFixed(Stream stream)
        {
            UInt16 mantissa = ReadUShort(stream);
            UInt16 fraction = ReadUShort(stream);
            return mantissa + fraction / (UInt16.MaxValue);
        }

        /// <summary>
        /// Reversing the two bytes makes BitConverter on a little-endian machine read them
        /// big-endian; if the stream ends early, the unread bytes stay zero.
        /// </summary>
        private UInt16 ReadUShort(Stream stream)
        {
            byte[] arr = new byte[2];
            stream.Read(arr, 0, arr.Length);
            Array.Reverse(arr);
            return (UInt16)BitConverter.ToInt16(arr, 0);
        }

        private UInt32 ReadUInt(Stream stream)
        {
            byte[] arr = new byte[4];
            stream.Read(arr, 0, arr.Length);
            Array.Reverse(arr);
            return (UInt32)BitConverter.ToInt32(arr, 0);
        }

        private UInt32 ReadULong(Stream stream)
        {
            return ReadUInt(stream);
        }
    }
}
