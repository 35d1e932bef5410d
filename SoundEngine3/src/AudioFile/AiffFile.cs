/*
 * Reads and writes AIFF audio as big-endian chunk streams. On load, ReadAiffHeader walks the FORM
 * container's chunks to find the COMM format fields and the SSND sample block, then Read decodes
 * every sample frame into two 16-bit buffers that GetSample serves. For writing, Create must run
 * first: it lays down a 54-byte header with a zero frame count and an empty SSND chunk. Each
 * Record call then appends interleaved samples and patches the FORM size, frame count and SSND
 * size in place, and FinishRecord hands the written stream to Load and disposes it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

using SoundEngine3.AudioProcessing;
using SharpDepend;

namespace SoundEngine3.AudioFile
{
    public sealed class AiffFile : AudioFileBase<WaveDescription>
    {
        /// <summary>
        /// Header of one chunk: chunkStart is the stream offset of its four-character name, and
        /// chunkLength is the size that follows the eight-byte header.
        /// </summary>
        public struct AiffChunk
        {
            public string chunkName;
            public uint chunkLength;
            public uint chunkStart;
            public AiffChunk(uint start, string name, uint length)
            {
                chunkStart = start;
                chunkName = name;
                // Chunks are padded to even length, so an odd length is rounded up: a 17-byte
                // chunk is stored as 18, and skipping chunkLength bytes also skips the pad byte.
                chunkLength = length + (uint)(length % 2 == 1 ? 1 : 0);
            }
        }

        /// <summary>
        /// Target stream while recording; Create sets it and FinishRecord or Dispose clears it. It
        /// is separate from waveStream, the stream being decoded.
        /// </summary>
        private Stream mStream;
        private bool mSuccess;

        public override double Length
        {
            get { return AudioLength; }
        }
        public override bool CanStream { get { return false; } }

        /// <summary>
        /// The amount of channels this audio file is using.
        /// </summary>
        public ushort Channels { get; private set; }

        public int ByteRate { get; private set; }
        public ushort BlockAlign { get; private set; }
        public ushort BitsPerSample { get; private set; }

        /// <summary>
        /// The number of samples per channel.
        /// </summary>
        public int AudioLength { get; private set; }

        /// <summary>
        /// The number of bytes of data for all channels.
        /// </summary>
        public int AudioDataLength { get { return (int)(AudioLength * ((Channels * BitsPerSample) / 8d)); } }

        //---------------------------------------------------------------------------
        // Loop Information
        //---------------------------------------------------------------------------
        /// <summary>
        /// Sample at which the audio loop begins
        /// </summary>
        public int LoopStartSample { get; private set; }
        /// <summary>
        /// Sample at which the audio loop ends
        /// </summary>
        public int LoopEndSample { get; private set; }

        private int load_position;

        /// <summary>
        /// Records the offset before the name is read, so callers can locate data relative to the
        /// chunk start, then reads the name and the big-endian length.
        /// </summary>
        static private AiffChunk ReadChunkHeader(BinaryReader br)
        {
            return new AiffChunk((uint)br.BaseStream.Position, ReadChunkName(br), ConvertInt(br.ReadBytes(4)));
        }

        static private string ReadChunkName(BinaryReader br)
        {
            return new string(br.ReadChars(4));
        }

        /// <summary>
        /// Assembles four bytes most significant first, so 00 00 00 2E gives 46. Throws if fewer
        /// than four bytes were read, as happens at the end of the stream.
        /// </summary>
        static private uint ConvertInt(byte[] buffer)
        {
            if (buffer.Length != 4)
            {
                throw new Exception("Incorrect length for long.");
            }
            return (((uint)buffer[0] << 24) |
                    ((uint)buffer[1] << 16) |
                    ((uint)buffer[2] << 8) |
                     (uint)buffer[3]);
        }

        /// <summary>
        /// Big-endian signed 16-bit value; FF FE gives -2 because the cast to short keeps the sign
        /// bit.
        /// </summary>
        static private short ConvertShort(byte[] buffer)
        {
            if (buffer.Length != 2)
            {
                throw new Exception("Incorrect length for int.");
            }
            return (short)((buffer[0] << 8) |
                            buffer[1]);
        }

        /// <summary>
        /// Converts an unsigned value to double by moving it into signed long range around 2^31 and
        /// adding 2^31 back as a double; for 5 the wrapped difference casts to -2147483643, which
        /// plus 2147483648 is 5.
        /// </summary>
        static private double UnsignedToFloat(ulong u)
        {
            return ((double)((long)(u - 2147483647 - 1))) + 2147483648.0;
        }

        /// <summary>
        /// Scales x by 2 to the power exp, so ldexp(3, -1) is 1.5.
        /// </summary>
        static private double ldexp(double x, int exp)
        {
            return x * Math.Pow(2, exp);
        }

        /// <summary>
        /// Decodes an 80-bit IEEE extended value: one sign bit, a 15-bit exponent biased by 16383,
        /// and a 64-bit mantissa with an explicit integer bit, split here into two 32-bit halves.
        /// For 44100 stored as 40 0E AC 44 and six zeros, expon is 16398, minus the bias is 15,
        /// minus 31 is -16, and 0xAC440000 times 2^-16 is 44100.
        /// </summary>
        static private double ConvertExtended(byte[] bytes)
        {
            if (bytes.Length != 10)
            {
                throw new Exception("Incorrect length for IEEE extended.");
            }
            double f;
            int expon = (((int)bytes[0] & 0x7F) << 8) | ((int)bytes[1] & 0xFF);
            uint hiMant = (((uint)bytes[2] & 0xFF) << 24) |
                          (((uint)bytes[3] & 0xFF) << 16) |
                          (((uint)bytes[4] & 0xFF) << 8) |
                          (((uint)bytes[5] & 0xFF));
            uint loMant = (((uint)bytes[6] & 0xFF) << 24) |
                          (((uint)bytes[7] & 0xFF) << 16) |
                          (((uint)bytes[8] & 0xFF) << 8) |
                          (((uint)bytes[9] & 0xFF));
            // An all-zero exponent and mantissa is zero; the sign bit is still applied below, so
            // it can come out as -0.0.
            if (expon == 0 && hiMant == 0 && loMant == 0)
            {
                f = 0.0;
            }
            else
            {
                if (expon == 0x7FFF)
                {
                    // Infinity or NaN
                    f = double.NaN;
                }
                else
                {
                    expon -= 16383;
                    // This 31 is intentional; the loMant should be 2^63 not
                    // 2^64.  The ldexp will increment the exponent by 1 for us.
                    f = ldexp(UnsignedToFloat(hiMant), expon -= 31);
                    f += ldexp(UnsignedToFloat(loMant), expon -= 32);
                }
            }

            if ((bytes[0] & 0x80) == 0x80)
            {
                return -f;
            }
            else
            {
                return f;
            }
        }

        /// <summary>
        /// Parses the container from the stream's current position and reports format fields
        /// through out parameters; chunks other than COMM and SSND are appended to chunks when it
        /// is non-null. Returns false on a missing FORM tag, a form type other than AIFF or AIFC,
        /// an undersized COMM or SSND, an AIFC compression type other than none, or when no SSND
        /// chunk appears. The reader is left after the last chunk read, not at the samples.
        /// </summary>
        public static bool ReadAiffHeader(Stream stream, out long dataChunkPosition, out int dataChunkLength, List<AiffChunk> chunks, out ushort channels, out int sampleRate, out int bitRate, out int bitsPerSample)
        {
            channels = 0;
            sampleRate = 0;
            bitRate = 0;
            bitsPerSample = 0;
            dataChunkLength = 0;
            // -1 marks that no SSND chunk has been seen; the final check depends on it.
            dataChunkPosition = -1L;
            BinaryReader r = new BinaryReader(stream);
            if (ReadChunkName(r) != "FORM")
            {
                // signals the AIFF
                return false;
            }
            // The FORM size is read and discarded; the loop runs to the stream's real end instead.
            ConvertInt(r.ReadBytes(4));
            string format = ReadChunkName(r);
            if (format != "AIFC" && format != "AIFF")
            {
                return false;
            }

            dataChunkLength = 0;
            while (r.BaseStream.Position < r.BaseStream.Length)
            {
                AiffChunk nextChunk = ReadChunkHeader(r);
                long remaining = r.BaseStream.Length - r.BaseStream.Position;
                // A chunk claiming more bytes than remain is cut to the remaining count, so a
                // truncated file still yields its SSND data instead of overrunning on the skip.
                if (nextChunk.chunkLength > remaining)
                {
                    nextChunk.chunkLength = (uint)Math.Max(0L, remaining);
                }
                // Reachable only when more than int.MaxValue bytes remain, since lengths are cast
                // to int for the skips and the data length below.
                if (nextChunk.chunkLength > int.MaxValue)
                {
                    return false;
                }
                if (nextChunk.chunkName == "COMM")
                {
                    // COMM needs 18 bytes: channels (2), frame count (4), sample size (2) and
                    // sample rate (10).
                    if (nextChunk.chunkLength < 18)
                    {
                        return false;
                    }
                    short numChannels = ConvertShort(r.ReadBytes(2));
                    // The frame count is ignored; Read derives the length from the SSND size
                    // instead.
                    ConvertInt(r.ReadBytes(4));
                    short sampleSize = ConvertShort(r.ReadBytes(2));
                    double sampleRateExtended = ConvertExtended(r.ReadBytes(10));

                    channels = (ushort)numChannels;
                    sampleRate = (int)sampleRateExtended;
                    bitRate = (int)sampleSize;
                    // bitRate and bitsPerSample both receive the sample size.
                    bitsPerSample = (ushort)bitRate;
                    // AIFC extends COMM with a four-character compression type; only uncompressed
                    // data is accepted, and the rest of the chunk, such as the compression name,
                    // is skipped.
                    if (nextChunk.chunkLength > 18 && format == "AIFC")
                    {
                        if (nextChunk.chunkLength < 22)
                        {
                            return false;
                        }
                        if (new String(r.ReadChars(4)).ToLower() != "none")
                        {
                            return false;
                        }
                        r.ReadBytes((int)nextChunk.chunkLength - 22);
                    }
                    else
                    {
                        r.ReadBytes((int)nextChunk.chunkLength - 18);
                    }
                }
                else if (nextChunk.chunkName == "SSND")
                {
                    if (nextChunk.chunkLength < 8)
                    {
                        return false;
                    }
                    uint offset = ConvertInt(r.ReadBytes(4));
                    ConvertInt(r.ReadBytes(4)); // Reading the blocksize
                    // Samples start after the 8-byte chunk header, the 4-byte offset and the
                    // 4-byte block size, plus the declared offset: a chunk at 38 with offset 0
                    // gives 54.
                    dataChunkPosition = nextChunk.chunkStart + 16 + offset;
                    // Covers every byte after the offset and block-size fields.
                    dataChunkLength = (int)nextChunk.chunkLength - 8;
                    r.ReadBytes((int)nextChunk.chunkLength - 8);
                }
                else
                {
                    if (chunks != null) chunks.Add(nextChunk);
                    r.ReadBytes((int)nextChunk.chunkLength);
                }
                // A chunk named four NUL characters, as read from zero-filled bytes, ends the
                // scan.
                if (nextChunk.chunkName == "\0\0\0\0")
                {
                    break;
                }
            }
            if (dataChunkPosition == -1)
            {
                return false;
            }
            return true;
        }

        public override bool IsValid { get { return mSuccess; } }

        private bool mStreamInUse;

        private bool mIsRecording;
        public override bool IsRecording
        {
            get
            {
                return mStreamInUse;
            }
        }

        public short BitRate { get; private set; }

        public short[] mAudioBufferLeft;
        public short[] mAudioBufferRight;

        private WaveAudioFormat waveFormat;
        private Stream waveStream;
        private bool ownInput;

        private long dataPosition;
        private int dataChunkLength;

        /// <summary>
        /// Reads the header from the start, seeks to the sample data and decodes all samples at
        /// once, keeping the stream as waveStream. Read relies on Channels, BitsPerSample and
        /// dataChunkLength having been set first.
        /// </summary>
        public override void OnLoad(Stream stream)
        {
            stream.Position = 0;
            waveStream = stream;

            ushort channels;
            int sampleRate;
            int bitRate;
            int bitsPerSample;
            mSuccess = ReadAiffHeader(waveStream, out dataPosition, out dataChunkLength, chunks, out channels, out sampleRate, out bitRate, out bitsPerSample);
            // ReadAiffHeader leaves the stream past the last chunk; this seek moves it back to the
            // first sample byte for Read.
            Position = 0;

            Channels = channels;
            SourceSampleRate = sampleRate;
            BitRate = (short)bitRate;
            BitsPerSample = (ushort)bitsPerSample;

            Read();
        }

        /// <summary>
        /// Offset relative to the first sample byte; the setter clamps to Length, then adds
        /// dataPosition to get the absolute stream position.
        /// </summary>
        private long Position
        {
            get
            {
                return waveStream.Position - dataPosition;
            }
            set
            {
                lock (this)
                {
                    value = (long)Math.Min(value, Length);
                    waveStream.Position = value + dataPosition;
                }
            }
        }

        private void Read()
        {
            // Bytes per frame across all channels; stereo 16-bit is 4, so a 4000-byte SSND gives
            // AudioLength 1000.
            double frameBytes = (Channels * BitsPerSample) / 8d;
            if (dataChunkLength < 0)
            {
                dataChunkLength = 0;
            }
            // Zero channels or zero bits give an empty file instead of a division by zero.
            AudioLength = frameBytes > 0 ? (int)(dataChunkLength / frameBytes) : 0;
            mAudioBufferLeft = new short[AudioLength];
            mAudioBufferRight = new short[AudioLength];

            byte[] data = new byte[dataChunkLength];
            waveStream.Read(data, 0, dataChunkLength);

            // Samples are interleaved per frame; only channels 0 and 1 are kept, and any further
            // channels are decoded and dropped. Depths other than 8, 16, 24 and 32 leave every
            // sample at 0.
            for (int i = 0; i < AudioLength; i++)
            {
                for (int j = 0; j < Channels; j++)
                {
                    int di = 0;
                    int byteCount = (BitsPerSample / 8);
                    // Offset of channel j in frame i; for stereo 16-bit, frame 3 channel 1 is
                    // 3*4+2 = 14.
                    int channelPos = ((i * (Channels * byteCount)) + (byteCount * j));
                    if (BitsPerSample == 24)
                    {
                        di = Extract24Bit(data, byteCount, channelPos);
                    }
                    else if (BitsPerSample == 16)
                    {
                        di = Extract16Bit(data, byteCount, channelPos);
                    }
                    else if (BitsPerSample == 8)
                    {
                        di = Extract8Bit(data, byteCount, channelPos);
                    }
                    else if (BitsPerSample == 32)
                    {
                        // For 32-bit data only the first two bytes of each four-byte sample are
                        // read, which in big-endian order are the most significant ones, giving a
                        // 16-bit value.
                        di = Extract16Bit(data, 2, channelPos);
                    }
                    if (j == 0) mAudioBufferLeft[i] = (short)di;
                    else if (j == 1) mAudioBufferRight[i] = (short)di;
                }
            }
        }

        /// <summary>
        /// Casts the description, so any other IAudioDescription type throws InvalidCastException.
        /// </summary>
        public override void Create(Stream stream, IAudioDescription audioDescription)
        {
            Create(stream, (WaveDescription)audioDescription);
        }

        /// <summary>
        /// Starts a new file: writes a header with zero sample frames and an empty SSND chunk, and
        /// remembers where samples begin; Record must only run after this. The FORM size of 46 is
        /// the 54-byte header minus the 8 bytes of the FORM tag and size field.
        /// </summary>
        public override void Create(Stream stream, WaveDescription audioDescription)
        {
            mStream = stream;

            Channels = audioDescription.Channels;
            SourceSampleRate = audioDescription.SampleRate;
            BitsPerSample = audioDescription.Depth;

            stream.Position = 0;
            stream.Write(Encoding.ASCII.GetBytes("FORM"), 0, 4);
            WriteInteger(stream, 46);
            stream.Write(Encoding.ASCII.GetBytes("AIFF"), 0, 4);

            // COMM: channels, sample frames (written by Record), sample size, sample rate.
            stream.Write(Encoding.ASCII.GetBytes("COMM"), 0, 4);
            WriteInteger(stream, 18);
            WriteUShort(stream, Channels);
            // Frame count at stream offset 22; Record patches it after every call.
            WriteInteger(stream, 0);
            WriteUShort(stream, BitsPerSample);
            stream.Write(ConvertToExtended(audioDescription.SampleRate), 0, 10);

            // SSND: size, offset and block size come before the samples.
            stream.Write(Encoding.ASCII.GetBytes("SSND"), 0, 4);
            // The SSND size starts at 8, for just the offset and block size; Record rewrites it at
            // offset 42.
            WriteInteger(stream, 8);
            WriteInteger(stream, 0);
            WriteInteger(stream, 0);

            // This is 54 for this layout, and Record appends samples from here.
            mDataPosition = stream.Position;
        }

        /// <summary>
        /// Encodes a non-negative integer rate as 80-bit extended: the mantissa is shifted left
        /// until bit 63 is set, lowering the exponent from 16383+63 once per shift. 44100 (0xAC44,
        /// top bit 15) needs 48 shifts, so the exponent is 16398 and the bytes are 40 0E AC 44 and
        /// six zeros. Zero returns ten zero bytes, which ConvertExtended reads back as 0.
        /// </summary>
        static private byte[] ConvertToExtended(int sampleRate)
        {
            byte[] bytes = new byte[10];
            ulong mantissa = (ulong)sampleRate;
            if (mantissa == 0)
            {
                return bytes;
            }
            int expon = 16383 + 63;
            while ((mantissa & 0x8000000000000000UL) == 0)
            {
                mantissa <<= 1;
                expon--;
            }
            bytes[0] = (byte)(expon >> 8);
            bytes[1] = (byte)expon;
            for (int i = 0; i < 8; i++)
            {
                bytes[2 + i] = (byte)(mantissa >> (56 - i * 8));
            }
            return bytes;
        }

        /// <summary>
        /// Receives the unrecognised chunks found while loading.
        /// </summary>
        private List<AiffChunk> chunks = new List<AiffChunk>();
        public AiffFile(AudioFileDescription description)
            : base(description) { }

        /// <summary>
        /// mDataPosition is the first sample byte of the file being written; mCurrentLength counts
        /// the frames written so far across Record calls.
        /// </summary>
        private long mDataPosition;
        private int mCurrentLength;

        /// <summary>
        /// Appends one frame per element of left.Samples, each a left and a right value clamped to
        /// -1..1, scaled to the target depth and written big-endian. Afterwards it rewrites the
        /// FORM size, the COMM frame count and the SSND size, so the header matches the data after
        /// every call. Returns the number of frames written, or 0 if Create has not run or
        /// FinishRecord has closed the stream.
        /// </summary>
        public override int Record(Channel left, Channel right, long audioFileSamplePosition, int channelsSampleOffset, int sampleLength)
        {
            lock (this)
            {
                if (mStream == null) return 0;
                mStreamInUse = true;
                try
                {
                    // Seeks past the data already written, using AudioLength from the previous
                    // call, so repeated calls append.
                    mStream.Position = mDataPosition + AudioDataLength;
                    int length = left.Samples.Length;
                    for (int i = 0; i < length; i++)
                    {
                        double leftValue = left.Samples[i];
                        double rightValue = right.Samples[i];

                        switch (BitsPerSample)
                        {
                            case 8:
                                {
                                    byte leftSample = (byte)(Math.Max(-1, Math.Min(1, leftValue)) * (byte.MaxValue));
                                    byte rightSample = (byte)(Math.Max(-1, Math.Min(1, rightValue)) * (byte.MaxValue));

                                    WriteBigEndian(mStream, leftSample, 1);
                                    WriteBigEndian(mStream, rightSample, 1);
                                }
                                break;
                            case 16:
                                {
                                    // Scaling truncates toward zero: 0.5 becomes 16383, and -1
                                    // becomes -32767.
                                    short leftSample = (short)(Math.Max(-1, Math.Min(1, leftValue)) * (short.MaxValue));
                                    short rightSample = (short)(Math.Max(-1, Math.Min(1, rightValue)) * (short.MaxValue));

                                    WriteBigEndian(mStream, leftSample, 2);
                                    WriteBigEndian(mStream, rightSample, 2);
                                }
                                break;
                            case 24:
                                {
                                    Int24 leftSample = (Int24)(int)(Math.Max(-1, Math.Min(1, leftValue)) * (int)Int24.MaxValue);
                                    Int24 rightSample = (Int24)(int)(Math.Max(-1, Math.Min(1, rightValue)) * (int)Int24.MaxValue);

                                    WriteBigEndian(mStream, leftSample.Value, 3);
                                    WriteBigEndian(mStream, rightSample.Value, 3);
                                }
                                break;
                            case 32:
                                {
                                    int leftSample = (int)(Math.Max(-1, Math.Min(1, leftValue)) * (int.MaxValue));
                                    int rightSample = (int)(Math.Max(-1, Math.Min(1, rightValue)) * (int.MaxValue));

                                    WriteBigEndian(mStream, leftSample, 4);
                                    WriteBigEndian(mStream, rightSample, 4);
                                }
                                break;
                            default:
                                // Throws inside the try, so mStreamInUse is still reset, while the
                                // header fields are not updated.
                                throw new NotSupportedException("BitsPerSample " + BitsPerSample + " not supported.");
                        }
                    }
                    mCurrentLength += left.Samples.Length;
                    AudioLength = mCurrentLength;
                    mStream.Position = 4;
                    // The FORM size counts everything after its 8-byte header; with 1000 stereo
                    // 16-bit frames it is 54 - 8 + 4000 = 4046.
                    WriteInteger(mStream, (int)(mDataPosition - 8 + AudioDataLength));
                    mStream.Position = 22;
                    WriteInteger(mStream, AudioLength);
                    mStream.Position = mDataPosition - 12;
                    // The SSND size covers the offset and block-size fields plus the data: 4008 in
                    // the same example.
                    WriteInteger(mStream, AudioDataLength + 8);
                    return left.Samples.Length;
                }
                finally
                {
                    mStreamInUse = false;
                }
            }
        }

        /// <summary>
        /// Waits until any Record in progress finishes, hands the written stream to Load, then
        /// disposes it and clears mStream, so later Record calls return 0.
        /// </summary>
        public override void FinishRecord()
        {
            lock (this)
            {
                // Make sure the waveFile isn't in use anywhere else.
                while (mStreamInUse) ;
                var stream = mStream;
                Load(stream);
                stream.Dispose();
                mStream = null;
            }
        }

        public sealed override void Dispose()
        {
            if (mStream != null)
            {
                mStream.Dispose();
                mStream = null;
            }
        }

        /// <summary>
        /// Little-endian, unlike the big-endian helpers above: the first byte is least significant,
        /// so 2E 00 00 00 gives 46.
        /// </summary>
        private int ReadInteger(Stream dis)
        {
            int[] buffer = new int[4];
            buffer[0] = dis.ReadByte();
            buffer[1] = dis.ReadByte() * 256;
            buffer[2] = dis.ReadByte() * 256 * 256;
            buffer[3] = dis.ReadByte() * 256 * 256 * 256;
            return buffer[3] + buffer[2] + buffer[1] + buffer[0];
        }

        private void WriteInteger(Stream stream, int value)
        {
            WriteBigEndian(stream, value, 4);
        }

        /// <summary>
        /// Writes the low byteCount bytes of value, most significant first: 46 with four bytes
        /// becomes 00 00 00 2E, and with byteCount 3 the top byte of the int is dropped.
        /// </summary>
        private static void WriteBigEndian(Stream stream, int value, int byteCount)
        {
            for (int i = byteCount - 1; i >= 0; i--)
            {
                stream.WriteByte((byte)(value >> (i * 8)));
            }
        }

        private ushort ReadUShort(Stream dis)
        {
            int[] buffer = new int[2];
            buffer[0] = dis.ReadByte();
            buffer[1] = dis.ReadByte() * 256;
            return (ushort)(buffer[1] + buffer[0]);
        }

        private void WriteUShort(Stream stream, ushort value)
        {
            WriteBigEndian(stream, value, 2);
        }

        /// <summary>
        /// Places the bytes at the top of an int so the sample's sign bit lands in bit 31, then
        /// shifts right arithmetically to sign-extend and divides by 256^(byteCount-2) to reduce to
        /// 16-bit range. For 80 00 00 the int is 0x80000000, the shift gives -8388608, and dividing
        /// by 256 gives -32768.
        /// </summary>
        private static int Extract24Bit(byte[] soundData, int byteCount, int channelPos)
        {
            int extractedData = 0;

            //isolate every byte corresponding to a sample
            for (int i = 0; i < byteCount; i++)
            {
                int index = channelPos + i;
                //have to offset by 8 bits for the each byte isolated so you have sample data
                extractedData = extractedData | (soundData[index] << (((byteCount - 1 - i) * 8) + 8));
                /*(1byte = 8 bits total, shift by 8 so that you have 
                 first bit of the first byte is stored in 9th digit) the value is then stored
                 in a 32bit integer (extractdata = 0)*/
            }

            /*now you have 32bit of memory you just need the lower 24bit
             (you could convert right away if you wanted*/
            extractedData >>= 8; //now convert to a 24bit value
            double bitDepthBase = Math.Pow(256, byteCount - 2); //256 is the base you want to raise 
            //it to the power of number of bytes that make up ur total sample (2 or 3 should ideally)

            return (int)(extractedData / bitDepthBase);

        }

        /// <summary>
        /// With byteCount 2 this is (b0 &lt;&lt; 8) | b1, and the short cast keeps the sign, so 80
        /// 00 gives -32768.
        /// </summary>
        private static int Extract16Bit(byte[] soundData, int byteCount, int channelPos)
        {
            int extractedData = 0;

            //you very rarely need other ammounts of bytes but just to be safe ill leave it in.
            for (int i = 0; i < byteCount; i++)
            {
                int index = channelPos + i;
                extractedData = (short)(extractedData | (soundData[index] << ((byteCount - 1 - i) * 8)));
            }
            return extractedData;
        }

        /// <summary>
        /// AIFF 8-bit samples are signed; the byte is reinterpreted as sbyte and scaled by 256, so
        /// 7F gives 32512 and 80 gives -32768.
        /// </summary>
        private static int Extract8Bit(byte[] soundData, int byteCount, int channelPos)
        {
            sbyte extractedData = 0;
            for (int i = 0; i < byteCount; i++)
            {
                int index = channelPos + i;
                extractedData = (sbyte)soundData[index];
            }
            return extractedData * 256;
        }

        /// <summary>
        /// Reads a sample-loop block with little-endian integers; the loop points are set only when
        /// the tenth integer read is 0.
        /// </summary>
        void LoadSmpl(Stream stream, int chunkSize)
        {
            ReadInteger(stream);// ' manufacturer
            ReadInteger(stream);//  ' product

            ReadInteger(stream);//  ' samplePeriod

            ReadInteger(stream);//  ' note
            ReadInteger(stream);//  ' pitchFraction
            ReadInteger(stream);//  ' SMPTE format
            ReadInteger(stream);//  ' SMPTE offset

            ReadInteger(stream);//  ' num sample loops
            ReadInteger(stream);//  ' num sample loops

            //            ' 36 * 4 = 144
            if (ReadInteger(stream) == 0)
            {
                // One loop
                LoopStartSample = ReadInteger(stream);
                LoopEndSample = ReadInteger(stream);

                ReadInteger(stream);//  ' fraction
                ReadInteger(stream);//  ' play count

                //    ' 5 * 4 = 20
            }
        }

        /// <summary>
        /// Mono files return the left buffer for every channel index; in stereo, any index other
        /// than 0 reads the right buffer.
        /// </summary>
        public override double GetSample(int channelIndex, int index)
        {
            if (channelIndex == 0 || Channels == 1) return mAudioBufferLeft[index];
            else return mAudioBufferRight[index];
        }

        /// <summary>
        /// Always 16-bit, with the engine's output channel count and sample rate.
        /// </summary>
        public override IAudioDescription CreateAudioDescriptionFromSetup(SoundEngine soundEngine)
        {
            return new WaveDescription()
            {
                Channels = (byte)soundEngine.AudioManager.OutputChannels,
                Depth = 16,
                SampleRate = (int)soundEngine.AudioManager.SampleRate,
            };
        }
    }
}
