/*
 * Bit-level field types used to build packet payloads. The TypeUIntegerN classes are fixed-width
 * unsigned fields built on Bitpack; each passes its width in bits to the base and exposes a typed
 * Value. TypeString and TypeStringASCII are length-prefixed strings: a 32-bit length field holds
 * twice the character count, followed by one field per character. Those fields are 16 bits each
 * for TypeString and 8 bits each for TypeStringASCII. Setting Text rebuilds the character fields,
 * and deserializing rebuilds the text from them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace DataStreamer.Types
{
    /// <summary>
    /// Eight bits per character, used for the handshake's initialization vector; characters above
    /// 255 become '?' when Text is set.
    /// </summary>
    public class TypeStringASCII : IBitStreamer
    {
        private String mText;
        /// <summary>
        /// Length prefix storing twice the character count; deserialization halves it to know how
        /// many characters follow.
        /// </summary>
        public TypeUInteger32 mTextLength;
        private List<TypeUInteger8> mTextC;
        public String Value
        {
            get { return Text; }
            set { Text = value; }
        }
        /// <summary>
        /// 32 bits for the length plus 8 per character, so "abc" takes 32 + 24 = 56 bits.
        /// </summary>
        public int BitCount
        {
            get
            {
                int __re = mTextLength.BitCount;
                int __re2 = 0;
                foreach (TypeUInteger8 m in mTextC) {
                    __re2 += m.BitCount;
                }
                return __re + __re2;
            }
        }

        public String Text
        {
            get { return mText; }
            set
            {
                // A null value throws at value.Length before anything changes; a value at or above
                // the length field's MaxRawValue is rejected.
                if ((uint)value.Length >= mTextLength.MaxRawValue)
                {
                    throw new IndexOutOfRangeException("Text is too large.");
                }

                mText = value;

                // Remove old
                mTextC.Clear();

                foreach (var m in value.ToCharArray())
                {
                    char c = m;

                    // Replacement keeps each character in one byte; for example, '€' is written as
                    // '?', while mText still holds the original string.
                    if(c<0 || c>255){
                        c = '?';
                    }

                    TypeUInteger8 o = new TypeUInteger8();
                    o.Value = (byte)c;
                    mTextC.Add(o);
                }

                // Example: "hi" stores 4, and ProcessDeserialize reads 4 / 2 = 2 characters.
                mTextLength.Value = (UInt32)(value.Length * 2);
            }
        }
        public TypeStringASCII()
        {
            mTextLength = new TypeUInteger32();
            mTextC = new List<TypeUInteger8>();
        }

        public void ProcessSerialize(byte[] rawData, ref int bitOffset)
        {
            mTextLength.ProcessSerialize(rawData, ref bitOffset);

            foreach (TypeUInteger8 m in mTextC) {
                m.ProcessSerialize(rawData, ref bitOffset);
            }
        }

        public void ProcessDeserialize(byte[] rawData, ref int bitOffset)
        {
            // Clearing first lets the same object be reused for several reads.
            mTextC.Clear();

            mTextLength.ProcessDeserialize(rawData, ref bitOffset);

            UInt32 len = mTextLength.Value/2;
            for (int i = 0; i < len; ++i) {
                TypeUInteger8 o = new TypeUInteger8();
                o.ProcessDeserialize(rawData, ref bitOffset);

                mTextC.Add(o);
            }

            StringBuilder mTextA = new StringBuilder(mTextC.Count);
            foreach (TypeUInteger8 m in mTextC) {
                // Text read back contains '?' wherever the sender replaced a character.
                mTextA.Append((char)m.Value);
            }
            mText = mTextA.ToString();
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>
        /// A string that represents the current object.
        /// </returns>
        public override string ToString()
        {
                return "[" + BitCount + " bits] " + mText;
        }
    }
    /// <summary>
    /// Ten-bit field; a ByteCount of 2 is the number of whole bytes needed to hold ten bits.
    /// </summary>
    public class TypeUInteger10 : Bitpack
    {
        public readonly static uint MaxValue = 1023;
        public readonly static int ByteCount = 2;

        public new UInt16 Value
        {
            // The cast keeps the low 16 bits of RawValue.
            get { return (UInt16)this.RawValue; }
            set { this.RawValue = value; }
        }

        public TypeUInteger10() : base(10) { }
    }
    public class TypeUInteger16 : Bitpack
    {
        public readonly static uint MaxValue = 65535;
        public readonly static int ByteCount = 2;

        public new UInt16 Value
        {
            get { return (UInt16)this.RawValue; }
            set { this.RawValue = value; }
        }

        public TypeUInteger16() : base(16) { }
    }
    /// <summary>
    /// Full 64-bit field, the only one whose Value needs no narrowing cast.
    /// </summary>
    public class TypeUInteger64 : Bitpack
    {
        public readonly static ulong MaxValue = 18446744073709551615;
        public readonly static int ByteCount = 8;

        public new ulong Value
        {
            get { return this.RawValue; }
            set { this.RawValue = value; }
        }

        public TypeUInteger64() : base(64) { }
    }
    public class TypeUInteger32 : Bitpack
    {
        public readonly static uint MaxValue = 4294967295;
        public readonly static int ByteCount = 4;

        public new UInt32 Value
        {
            get { return (UInt32)RawValue; }
            set { this.RawValue = value; }
        }

        public TypeUInteger32() : base(32) { }
    }
    /// <summary>
    /// Two-bit field, used by Property as its type tag.
    /// </summary>
    public class TypeUInteger2 : Bitpack
    {
        public readonly static uint MaxValue = 3;

        public new byte Value
        {
            get { return (byte)this.RawValue; }
            set { this.RawValue = value; }
        }

        public TypeUInteger2() : base(2) { }
    }
    public class TypeUInteger5 : Bitpack
    {
        public readonly static uint MaxValue = 31;

        public new byte Value
        {
            get { return (byte)this.RawValue; }
            set { this.RawValue = value; }
        }

        public TypeUInteger5() : base(5) { }
    }
    public class TypeUInteger7 : Bitpack
    {
        public readonly static uint MaxValue = 127;

        public new byte Value
        {
            get { return (byte)this.RawValue; }
            set { this.RawValue = value; }
        }

        public TypeUInteger7() : base(7) { }
    }
    /// <summary>
    /// Eight-bit field, one per character in TypeStringASCII.
    /// </summary>
    public class TypeUInteger8 : Bitpack
    {
        public readonly static uint MaxValue = 255;

        public new byte Value
        {
            get { return (byte)this.RawValue; }
            set { this.RawValue = value; }
        }

        public TypeUInteger8() : base(8) { }
    }
    /// <summary>
    /// Four-bit field, used for BinaryMessage.Tag and Hartbeat.TestValue4.
    /// </summary>
    public class TypeUInteger4 : Bitpack
    {
        public readonly static uint MaxValue = 7;

        public new byte Value
        {
            get { return (byte)this.RawValue; }
            set { this.RawValue = value; }
        }

        public TypeUInteger4() : base(4) { }
    }
    /// <summary>
    /// Sixteen bits per character, so every UTF-16 code unit of a .NET string is kept unchanged.
    /// </summary>
    public class TypeString : IBitStreamer
    {
        private String mText;
        public TypeUInteger32 mTextLength;
        private List<TypeUInteger16> mTextC;
        public String Value
        {
            get { return Text;}
            set { Text = value; }
        }
        /// <summary>
        /// 32 bits for the length plus 16 per character, so "abc" takes 32 + 48 = 80 bits.
        /// </summary>
        public int BitCount
        {
            get
            {
                int __re = mTextLength.BitCount;
                int __re2 = 0;
                foreach (TypeUInteger16 tex in mTextC) {
                    __re2 += tex.BitCount;
                }
                return __re + __re2;
            }
        }

        public String Text
        {
            get { return mText; }
            set
            {
                if ((uint)value.Length >= mTextLength.MaxRawValue) {
                    throw new IndexOutOfRangeException("Text is too large.");
                }

                mText = value;

                // Remove old
                mTextC.Clear();

                foreach (var m in value.ToCharArray())
                {
                    TypeUInteger16 o = new TypeUInteger16();
                    // A char converts to UInt16 without loss, so no replacement is needed here.
                    o.Value = m;
                    mTextC.Add(o);
                }

                // Twice the character count, which is the byte count of the text at two bytes per
                // character; "hi" stores 4.
                mTextLength.Value = (UInt32)(value.Length*2);
            }
        }
        public TypeString()
        {
            mTextLength = new TypeUInteger32();
            // The initial capacity of 256 only presizes the list; longer text still fits.
            mTextC = new List<TypeUInteger16>(256);
        }
        /// <summary>
        /// Goes through the Text setter, so the same length check and null behaviour apply.
        /// </summary>
        public TypeString(string text) : this()
        {
            this.Text = text;
        }

        public void ProcessSerialize(byte[] rawData, ref int bitOffset)
        {
            mTextLength.ProcessSerialize(rawData, ref bitOffset);

            foreach (TypeUInteger16 m in mTextC) {
                m.ProcessSerialize(rawData, ref bitOffset);
            }
        }

        public void ProcessDeserialize(byte[] rawData, ref int bitOffset)
        {
            mTextC.Clear();

            mTextLength.ProcessDeserialize(rawData, ref bitOffset);

            // Halving undoes the doubling in the Text setter; an odd stored value rounds down.
            UInt32 len = mTextLength.Value/2;
            for (int i = 0; i < len; ++i) {
                TypeUInteger16 o = new TypeUInteger16();
                o.ProcessDeserialize(rawData, ref bitOffset);

                mTextC.Add(o);
            }

            StringBuilder mTextA = new StringBuilder(mTextC.Count);
            foreach (TypeUInteger16 m in mTextC) {
                mTextA.Append((Char)m.Value);
            }
            // mText is set directly, skipping the Text setter and its length check.
            mText = mTextA.ToString();
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>
        /// A string that represents the current object.
        /// </returns>
        public override string ToString()
        {
            return "[" + BitCount + " bits] " + mText;
        }
    }
}
