/*
 * Packs an RGBA color into four bytes overlaid by 32-bit unsigned and signed views, so a color can
 * be built or read per channel or as one word. Constructors, per-channel operators, brightness
 * helpers and a random generator each return a new value, and the only shared state is the static
 * seed pair used by Random.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace SharpDepend.Datatypes
{
    /// <summary>
    /// Represents the RGBA values.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct Color
    {
        /// <summary>
        /// R, G, B and A are bytes 0 to 3 under Packet and PacketSigned, so on a little-endian
        /// machine Packet reads as A&lt;&lt;24 | B&lt;&lt;16 | G&lt;&lt;8 | R.
        /// </summary>
        [FieldOffset(0)]
        public byte R;
        [FieldOffset(1)]
        public byte G;
        [FieldOffset(2)]
        public byte B;
        [FieldOffset(3)]
        public byte A;
        [FieldOffset(0)]
        public uint Packet;
        [FieldOffset(0)]
        public int PacketSigned;

        /// <summary>
        /// Every constructor assigns the overlapping fields because a struct constructor must
        /// assign each field; the last write wins, so here Packet, written after the channels are
        /// zeroed, supplies all four bytes.
        /// </summary>
        public Color(int packet) { PacketSigned = 0; R = G = B = A = 0; Packet = (uint)packet; }
        public Color(uint packet) { PacketSigned = 0; R = G = B = A = 0; Packet = packet; }
        public static implicit operator Color(uint color)
        {
            return new Color(color);
        }

        public Color(byte r, byte g, byte b) { PacketSigned = 0; Packet = 0; G = g; B = b; R = r; A = 255; }
        public Color(byte a, byte r, byte g, byte b) { PacketSigned = 0; Packet = 0; R = r; G = g; B = b; A = a; }
        public Color(int a, int r, int g, int b) { PacketSigned = 0; Packet = 0; R = (byte)r; G = (byte)g; B = (byte)b; A = (byte)a; }

        /// <summary>
        /// With abgr true the r and b arguments trade places, so (255, 1, 2, 3, true) gives R=3,
        /// G=2, B=1.
        /// </summary>
        public Color(int a, int r, int g, int b, bool abgr) 
        {
            if (abgr)
            {
                PacketSigned = 0;
                Packet = 0;
                R = (byte)b;
                G = (byte)g;
                B = (byte)r;
                A = (byte)a;
            }
            else
            {
                PacketSigned = 0;
                Packet = 0; 
                R = (byte)r;
                G = (byte)g; 
                B = (byte)b; 
                A = (byte)a; 
            }
        }

        /// <summary>
        /// All values have to be from 0.0 to 1.0
        /// </summary>
        public Color(double r, double g, double b) { PacketSigned = 0; Packet = 0; R = (byte)(r * 255.0); G = (byte)(g * 255.0); B = (byte)(b * 255.0); A = 255; }

        /// <summary>
        /// All values have to be from 0.0 to 1.0
        /// </summary>
        public Color(double r, double g, double b, double a) { PacketSigned = 0; Packet = 0; R = (byte)(r * 255.0); G = (byte)(g * 255.0); B = (byte)(b * 255.0); A = (byte)(a * 255.0); }
        /// <summary>
        /// Channels come from the Vector4 components as R=X2, G=Y2, B=X1, A=Y1, each scaled by 255
        /// and truncated, so 0.5 gives 127.
        /// </summary>
        public Color(Vector4 vector) { PacketSigned = 0; Packet = 0; R = (byte)(vector.X2 * 255.0); G = (byte)(vector.Y2 * 255.0); B = (byte)(vector.X1 * 255.0); A = (byte)(vector.Y1 * 255.0); }

        public Vector4 ToVector4()
        {
            return new Vector4(A / 255.0, R / 255.0, G / 255.0, B / 255.0);
        }


        /// <summary>
        /// These operators work on each byte channel separately; +, - and the Color product assign
        /// back into byte fields, so in the default unchecked context results wrap modulo 256, e.g.
        /// 200 + 100 gives 44.
        /// </summary>
        public static Color operator -(Color left, Color right) { Color color = left; color.R -= right.R; color.G -= right.G; color.B -= right.B; color.A -= right.A; return color; }
        public static Color operator +(Color left, Color right) { Color color = left; color.R += right.R; color.G += right.G; color.B += right.B; color.A += right.A; return color; }
        public static Color operator *(Color left, Color right) { Color color = left; color.R *= right.R; color.G *= right.G; color.B *= right.B; color.A *= right.A; return color; }
        /// <summary>
        /// Scaling by a double is capped at 255 before the cast, so R=200 times 1.5 gives 255
        /// rather than wrapping.
        /// </summary>
        public static Color operator *(Color left, double right) { Color color = left; color.R = (byte)Math.Min(255, color.R * right); color.G = (byte)Math.Min(255, color.G * right); color.B = (byte)Math.Min(255, color.B * right); color.A = (byte)Math.Min(255, color.A * right); return color; }
        public static Color operator /(Color left, double right) { Color color = left; color.R = (byte)(color.R / right); color.G = (byte)(color.G / right); color.B = (byte)(color.B / right); color.A = (byte)(color.A / right); return color; }

        /// <summary>
        /// Scales R, G and B by one factor so the largest becomes 255 and the others keep their
        /// ratio to it, e.g. (100, 50, 0) times 2.55 gives (255, 127, 0); the three-byte
        /// constructor makes the result opaque.
        /// </summary>
        public Color Normalized
        {
            get
            {
                double max = Math.Max(Math.Max(R, G), B);
                double conversion = 255.0 / max;
                return new Color(
                    (byte)(R * conversion),
                    (byte)(G * conversion),
                    (byte)(B * conversion));
            }
        }

        /// <summary>
        /// Gives where value lies between min and max as a fraction, e.g. min 55, max 255 and value
        /// 155 give 0.5.
        /// </summary>
        private double ProcentMiddle(double min, double max, double value)
        {
            double div = max - min;
            return (value - min) / div;
        }

        /// <summary>
        /// Starting from Normalized, takes the first channel at 255 (R, then G, then B), zeroes the
        /// smaller of the other two and moves the larger to its fraction of the way from that
        /// smaller value to 255: (255, 155, 55) gives fraction 100 / 200 = 0.5 and result (255,
        /// 127, 0).
        /// </summary>
        public Color Stretch
        {
            get
            {
                Color color = Normalized;
                if (color.R == 255)
                {
                    if (color.B < color.G)
                    {
                        double procent = ProcentMiddle(color.B, 255, color.G);
                        color.B = 0;
                        color.G = (byte)(255.0 * procent);
                    }
                    else
                    {
                        double procent = ProcentMiddle(color.G, 255, color.B);
                        color.G = 0;
                        color.B = (byte)(255.0 * procent);
                    }
                }
                else if (color.G == 255)
                {
                    if (color.B < color.R)
                    {
                        double procent = ProcentMiddle(color.B, 255, color.R);
                        color.B = 0;
                        color.R = (byte)(255.0 * procent);
                    }
                    else
                    {
                        double procent = ProcentMiddle(color.R, 255, color.B);
                        color.R = 0;
                        color.B = (byte)(255.0 * procent);
                    }
                }
                else if (color.B == 255)
                {
                    if (color.R < color.G)
                    {
                        double procent = ProcentMiddle(color.R, 255, color.G);
                        color.R = 0;
                        color.G = (byte)(255.0 * procent);
                    }
                    else
                    {
                        double procent = ProcentMiddle(color.G, 255, color.R);
                        color.G = 0;
                        color.R = (byte)(255.0 * procent);
                    }
                }

                return color;
            }
        }

        static int mZ = (int)DateTime.Now.Ticks;
        static int mW = (int)DateTime.Now.Ticks;

        /// <summary>
        /// Creates a random Color with 255 alpha value.
        /// </summary>
        public static Color Random()
        {
            return Random(255);
        }

        /// <summary>
        /// Each seed, both taken from the same tick count, advances as its low 16 bits times a
        /// constant plus its high 16 bits; z shifted up 16 plus w makes one int, which the
        /// packed-int constructor spreads over the channels before the initializer sets A to alpha.
        /// </summary>
        public static Color Random(byte alpha)
        {
            int z = mZ;
            int w = mW;
            z = 36969 * (z & 65535) + (z >> 16);
            w = 18000 * (w & 65535) + (w >> 16);

            int random = (z << 16) + w;
            mZ = z;
            mW = w;
            return new Color(random) { A = alpha };
        }

        /// <summary>
        /// These literals are all ints, so they select the (a, r, g, b) constructor: the first
        /// argument is alpha and every named color except Transparent is opaque.
        /// </summary>
        public static readonly Color Black = new Color(255, 0, 0, 0);
        public static readonly Color Gray = new Color(255, 127, 127, 127);
        public static readonly Color DarkGray = new Color(255, 55, 55, 55);
        public static readonly Color Red = new Color(255, 255, 0, 0);
        public static readonly Color Green = new Color(255, 0, 255, 0);
        public static readonly Color Blue = new Color(255, 0, 0, 255);
        public static readonly Color LightBlue = new Color(255, 173, 216, 230);
        public static readonly Color White = new Color(255, 255, 255, 255);
        public static readonly Color Pink = new Color(255, 255, 192, 203); 
        public static readonly Color LightSkyBlue = new Color(255, 135, 206, 250); 
        public static readonly Color Orange = new Color(255, 255, 96, 0); 

        /// <summary>
        /// Grays the Color with the scale value.
        /// </summary>
        /// <param name="scale">The scale, where 1.0 is complete gray and 0.0 is the original color. Must be a value between 0.0 and 1.0</param>
        public Color Grayed(double scale)
        {
            if (scale < 0 || scale > 1)
                throw new ArgumentOutOfRangeException("Scale can only be in range between 0.0 to 1.0");
            // Blends each channel toward the mean of R, G and B: scale 0.5 on (200, 100, 0) gives
            // mean 100 and result (150, 100, 50), with alpha set to 255.
            double mid = (R + G + B) / 3.0;
            return new Color(
                (byte)(mid * scale + R * (1.0 - scale)),
                (byte)(mid * scale + G * (1.0 - scale)),
                (byte)(mid * scale + B * (1.0 - scale)));
        }

        public static readonly Color Transparent = new Color(0,0,0,0);
    }
}
