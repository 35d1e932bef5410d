/*
 * Converts between bytes and uppercase hexadecimal text, two characters per byte with the high
 * nibble first. Encoding goes through the per-nibble ToHex(byte, int) and takes either an array or
 * a stream read in 1024-byte blocks. Decoding parses each character pair back into a byte, either
 * into an array or into a new MemoryStream-derived stream rewound to its start.
 */
using System;
using System.IO;
using System.Linq;

namespace RaltaTo.Core.Utils
{
    public static class HexConverter
    {
        public static string ToHex(Stream data)
        {
            var hex = new System.Text.StringBuilder((int)data.Length);
            // Starting at 1024 makes the loop run at least once; it stops after the first read
            // that returns fewer than 1024 bytes.
            int read = 1024;
            byte[] buffer = new byte[1024];
            while (read == 1024)
            {
                read = data.Read(buffer, 0, 1024);
                for (int i = 0; i < read; i++)
                {
                    hex.Append(ToHex(buffer[i], 0));
                    hex.Append(ToHex(buffer[i], 1));
                }
            }
            return hex.ToString();
        }

        public static string ToHex(byte[] data)
        {
            int data_size = data.Length;
            var hex = new System.Text.StringBuilder(data_size);
            for (int i = 0; i < data_size; i++)
            {
                hex.Append(ToHex(data[i], 0));
                hex.Append(ToHex(data[i], 1));
            }
            return hex.ToString();
        }

        /// <summary>
        /// Index 0 yields the high nibble and 1 the low one, so 0xAB gives 'A' then 'B'; any other
        /// index throws.
        /// </summary>
        public static char ToHex(byte b, int index)
        {
            byte hex;
            if (index == 1)
            {
                hex = (byte)(b & 0xF);
            }
            else if (index == 0)
            {
                hex = (byte)(b >> 0x4);
            }
            else
            {
                throw new InvalidOperationException("index parameter can only be 1 or 0.");
            }
            char c;
            // Values 0–9 map from 48 ('0') and 10–15 from 65 ('A'), so 11 gives 'B' and the output
            // is always uppercase.
            if (hex < 10)
            {
                c = (char)(48 + hex);
            }
            else
            {
                c = (char)(65 + (hex - 10)); // 10 == A
            }
            return c;
        }

        public static byte[] FromHex(string hex)
        {
            int hex_size = hex.Length;
            if (hex_size % 2 != 0)
                throw new Exception("hex must be paired with two chars for each hex.");

            byte[] data = new byte[hex_size/2];
            int index = -1;
            for (int i = 0; i < hex_size; i += 2)
            {
                byte d0 = byte.Parse(StringUtils.ToString(hex[i]),
                    System.Globalization.NumberStyles.HexNumber);
                byte d1 = byte.Parse(StringUtils.ToString(hex[i + 1]),
                    System.Globalization.NumberStyles.HexNumber);
                // Each character is parsed alone as a hex digit, so either case is accepted; "1f"
                // gives 1*16+15 = 31.
                int b = d0 * 16 + d1;
                data[++index] = (byte)b;
            }
            return data;
        }

        public static T FromHex<T>(string hex)
            where T : MemoryStream, new()
        {
            long hex_size = hex.Length;
            if (hex_size%2 != 0)
                throw new Exception("hex must be paired with two chars for each hex.");

            var stream = new T();
            // The length is preset to the decoded size, and writes start at position 0 and fill it
            // in 1024-byte chunks, with the partial last chunk written after the loop.
            stream.SetLength(hex_size/2);
            byte[] buffer = new byte[1024];
            int written = 0;
            for (long i = 0; i < hex_size; i += 2)
            {
                byte d0 = byte.Parse(StringUtils.ToString(hex[(int)i]),
                    System.Globalization.NumberStyles.HexNumber);
                byte d1 = byte.Parse(StringUtils.ToString(hex[(int)(i + 1)]),
                    System.Globalization.NumberStyles.HexNumber);
                int b = d0 * 16 + d1;
                buffer[written] = (byte)b;
                if ((++written) == 1024)
                {
                    stream.Write(buffer, 0, written);
                    written = 0;
                }
            }
            stream.Write(buffer, 0, written);
            // Rewinding lets the caller read from the first decoded byte.
            stream.Position = 0;
            return stream;
        }
    }
}
