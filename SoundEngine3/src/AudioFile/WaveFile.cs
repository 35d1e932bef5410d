/*
 * Reads and writes PCM WAV audio in RIFF form. OnLoad walks the chunk list of a given stream: it
 * reads the format fields, decodes the data chunk into per-channel 16-bit arrays and takes a
 * forward loop from the smpl chunk, and GetSample then serves values from those arrays. For
 * writing, Create lays down a 44-byte header with empty sizes and remembers where the size fields
 * and sample data sit. Each Record call then appends interleaved frames after the data and
 * rewrites both sizes, and FinishRecord waits for any write in progress, passes the stream to the
 * base Load and disposes it. Record and FinishRecord share the stream under a lock on the
 * instance.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using SoundEngine3.AudioProcessing;

namespace SoundEngine3.AudioFile
{
    /// <summary>
    /// Keeps all decoded samples in memory, so CanStream is false, and Length reports the frame
    /// count rather than seconds.
    /// </summary>
    public sealed class WaveFile : AudioFileBase<WaveDescription>
    {
        private Stream mStream;
        private bool mSuccess;
        private int load_position;
        private bool mStreamInUse;
        private bool mIsRecording;

        /// <summary>
        /// Decoded samples of the first two channels, scaled to the signed 16-bit range whatever
        /// the file's bit depth; channels beyond the second are not kept.
        /// </summary>
        public short[] mAudioBufferLeft;
        public short[] mAudioBufferRight;

        /// <summary>
        /// Stream offset of the RIFF size field, set by Create and rewritten after every Record.
        /// </summary>
        private long mChunkSizePosition;
        /// <summary>
        /// Offset of the first sample byte, 44 for the header Create writes; the data size field
        /// sits in the 4 bytes before it.
        /// </summary>
        private long mDataPosition;

        /// <summary>
        /// Frames recorded so far; Record copies it into AudioLength so that AudioDataLength points
        /// at the end of the written data.
        /// </summary>
        private int mCurrentLength;


        public WaveAudioFormat AudioFormat { get; private set; }
        public ushort Channels { get; private set; }
        public int ByteRate { get; private set; }
        public ushort BlockAlign { get; private set; }
        public ushort BitsPerSample { get; private set; }

        public int AudioLength { get; private set; }
        public int AudioDataLength
        {
            // Frames × channels × bytes per sample, e.g. 1000 frames of stereo 24-bit give 1000 ×
            // 2 × 3 = 6000 bytes.
            get { return (int)(this.AudioLength * (this.Channels * (this.BitsPerSample / 8.0))); }
        }

        public int LoopStartSample
        {
            get;
            private set;
        }

        public int LoopEndSample
        {
            get;
            private set;
        }

        public override double Length
        {
            get { return AudioLength; }
        }
        
        public override bool CanStream
        {
            get { return false; }
        }

        public WaveFile(AudioFileDescription description) : base(description)
        {
            AudioFormat = WaveAudioFormat.PCM;
        }

        /// <summary>
        /// Becomes true only once OnLoad has found a data chunk after a supported format chunk.
        /// </summary>
        public override bool IsValid
        {
            get { return mSuccess; }
        }
        /// <summary>
        /// Reports whether a Record call is writing to the stream right now, not whether recording
        /// has started.
        /// </summary>
        public override bool IsRecording
        {
            get { return mStreamInUse; }
        }

        /// <summary>
        /// Parses the RIFF list in order: the RIFF and WAVE tags, any chunks before fmt, the format
        /// fields, then every later chunk until the stream ends. On a missing tag or an unsupported
        /// format it returns early without setting IsValid.
        /// </summary>
        public override void OnLoad(Stream stream)
        {
            mStream = stream;

            mStream.Position = 0;

            byte[] szText = new byte[4];
            mStream.Read(szText, 0, szText.Length);

            // Did it find the RIFF header?

            if (!Encoding.UTF8.GetString(szText, 0, szText.Length).Equals("RIFF"))
            {
                //Can not locate RIFF header in wave file.
                return;
            }

            // Overall RIFF size, read only to advance; the scan below runs to the stream's end
            // instead.
            ReadInteger(stream);

            mStream.Read(szText, 0, szText.Length);
            // Found the Wav header?
            if (!Encoding.UTF8.GetString(szText, 0, szText.Length).Equals("WAVE"))
            {
                //Can not locate WAVE header in wave file
                return;
            }

            // First chunk ID; the size read after it drives the skip loop below.
            mStream.Read(szText, 0, szText.Length);
            // Read the size of the format chunk; chunks before it (e.g. JUNK) are skipped
            int formatSize = ReadInteger(stream);
            while (!Encoding.UTF8.GetString(szText, 0, szText.Length).Equals("fmt ") && mStream.Position < mStream.Length)
            {
                // Skips the whole chunk plus its pad byte, so a 27-byte JUNK chunk advances 28
                // bytes and a 28-byte one also 28.
                mStream.Position += formatSize + (formatSize & 1);
                mStream.Read(szText, 0, szText.Length);
                formatSize = ReadInteger(stream);
            }
            // Remembered so any extra format bytes can be skipped once the known fields are read.
            long formatEnd = mStream.Position + formatSize;

            AudioFormat = (WaveAudioFormat)ReadUShort(mStream);
            if (AudioFormat == WaveAudioFormat.PCM)
            {
                Channels = ReadUShort(mStream);
                SourceSampleRate = ReadInteger(mStream);
                ByteRate = ReadInteger(mStream);
                BlockAlign = ReadUShort(mStream);
                BitsPerSample = ReadUShort(mStream);
            }
            else if (AudioFormat == WaveAudioFormat.EXTENSIBLE)
            {
                Channels = ReadUShort(mStream);
                SourceSampleRate = ReadInteger(mStream);
                ByteRate = ReadInteger(mStream);
                BlockAlign = ReadUShort(mStream);
                BitsPerSample = ReadUShort(mStream);
                // cbSize, valid bits and channel mask of the extensible header, read only to move
                // past them.
                ReadUShort(mStream);
                ReadUShort(mStream);
                ReadInteger(mStream);
                byte[] subFormat = new byte[16];
                mStream.Read(subFormat, 0, 16);
                Encoding.UTF8.GetString(subFormat, 0, subFormat.Length);
                // The sub-format GUID begins with the format code, so an extensible file is
                // accepted only when that code is PCM.
                if (BitConverter.ToUInt16(subFormat, 0) != (ushort)WaveAudioFormat.PCM)
                {
                    mSuccess = false;
                    return;
                }
            }
            else
            {
                mSuccess = false;
                return;
            }

            // The format chunk can hold more than the fields read above (e.g. 18 bytes).
            mStream.Position = formatEnd;

            szText = new byte[4];

            bool bContinue = true;
            // Each pass reads an ID and a size, handles the chunk, then seeks to the next chunk
            // from the saved offset, so a handler that reads too little or too much does not shift
            // the parse.
            while (mStream.Position < mStream.Length & bContinue)
            {
                Array.Clear(szText, 0, szText.Length);
                mStream.Read(szText, 0, szText.Length);
                string fourCC = Encoding.UTF8.GetString(szText, 0, szText.Length);
                int ChunkSize = ReadInteger(mStream);
                // ReadInteger returns sizes of 2^31 bytes or more as negative; the scan stops
                // there rather than seek backwards.
                if (ChunkSize < 0)
                    break;

                long nextchunkpos = mStream.Position;
                switch (fourCC)
                {
                    case "data":
                        // A data chunk placed before fmt was skipped by the earlier loop, so the
                        // format fields LoadData needs are set by now.
                        LoadData(mStream, ChunkSize);
                        mSuccess = true;
                        mStream.Position = nextchunkpos + ChunkSize;
                        break;
                    case "smpl":
                        LoadSmpl(mStream, ChunkSize);
                        mStream.Position = nextchunkpos + ChunkSize;
                        break;
                    case "inst":  // Instrument
                        mStream.Position = nextchunkpos + ChunkSize;
                        break;
                    case "fact":
                        mStream.Position = nextchunkpos + ChunkSize;
                        break;
                    default:
                        mStream.Position = nextchunkpos + ChunkSize;
                        break;
                }
                // A chunk of odd size is followed by a pad byte.
                mStream.Position += ChunkSize & 1;
            }
        }

        /// <summary>
        /// Casts the generic description; a description of any other type makes the cast throw
        /// InvalidCastException.
        /// </summary>
        public override void Create(Stream stream, IAudioDescription audioDescription)
        {
            Create(stream, (WaveDescription)audioDescription);
        }

        /// <summary>
        /// Writes a 44-byte header with a 16-byte fmt chunk, the current AudioFormat code and a
        /// zero data size, leaving the stream at the first sample byte; Record fills in both sizes
        /// afterwards.
        /// </summary>
        public override void Create(Stream stream, WaveDescription audioDescription)
        {
            mStream = stream;
            
            Channels = audioDescription.Channels;
            SourceSampleRate = audioDescription.SampleRate;
            BitsPerSample = audioDescription.Depth;

            // For 44100 Hz stereo 16-bit: ByteRate = 44100 × 2 × 16 / 8 = 176400 and BlockAlign =
            // 2 × 16 / 8 = 4.
            ByteRate = (int)SourceSampleRate  * Channels * BitsPerSample / 8;
            BlockAlign = (ushort)(Channels * BitsPerSample / 8);

            stream.Position = 0;

            stream.Write(Encoding.UTF8.GetBytes("RIFF"), 0, 4);
            
            //Chunk Size
            mChunkSizePosition = stream.Position;
            // Placeholder RIFF size, 36 for a header with no data; Record rewrites it.
            WriteInteger(stream, 36);
            
            //Format
            stream.Write(Encoding.UTF8.GetBytes("WAVE"), 0, 4);

            //SubChunck 1 ID
            stream.Write(Encoding.UTF8.GetBytes("fmt "), 0, 4);
            
            //SubChunck 1 Size 16Byte fix
            WriteInteger(stream, 16);
            
            //Audio Format
            WriteUShort(stream, (ushort)AudioFormat);
            
            WriteUShort(stream, Channels);
            WriteInteger(stream, (int)SourceSampleRate);
            WriteInteger(stream, ByteRate);
            WriteUShort(stream, BlockAlign);
            WriteUShort(stream, BitsPerSample);

            stream.Write(Encoding.UTF8.GetBytes("data"), 0, 4);
            // Placeholder data size, rewritten by Record.
            WriteInteger(stream, 0);

            mDataPosition = stream.Position;
        }

        public System.IO.Stream BaseStream
        {
            get
            {
                return mStream;
            }
        }


        /// <summary>
        /// Appends left.Samples.Length frames after the data already written and returns that
        /// count; right must hold at least as many samples. Each sample is clamped to [-1, 1] and
        /// scaled to the file's depth, written left then right when the file has more than one
        /// channel.
        /// </summary>
        public override int Record(Channel left, Channel right, long audioFileSamplePosition, int channelsSampleOffset, int sampleLength)
        {
            lock (this)
            {
                // Returns 0 once FinishRecord or Dispose has released the stream.
                if (mStream == null)
                    return 0;

                mStreamInUse = true;
                try
                {
                    // Seeks using the length before this call's frames are counted, so each call
                    // starts where the last one ended.
                    mStream.Position = mDataPosition + AudioDataLength;

                    mCurrentLength += left.Samples.Length;
                    AudioLength = mCurrentLength;

                    for (int i = 0; i < left.Samples.Length; i++ )
                    {
                        var leftSample = left.Samples[i];
                        var rightSample = right.Samples[i];



                        switch (BitsPerSample)
                        {
                            case 8:
                                // Unsigned 8-bit with 128 as zero: 0.0 gives 128, -1.0 gives 0,
                                // and 1.0 gives 256, capped to 255.
                                byte leftSample8 = (byte)Math.Min(0xFF, Math.Max(-1.0, Math.Min(1.0, leftSample)) * 0x80 + 0x80);
                                byte rightSample8 = (byte)Math.Min(0xFF, Math.Max(-1.0, Math.Min(1.0, rightSample)) * 0x80 + 0x80);
                                // Writes only the first of the short's bytes, which is the low
                                // byte on little-endian machines.
                                mStream.Write(BitConverter.GetBytes((short)leftSample8), 0, 1);
                                if (Channels > 1)
                                    mStream.Write(BitConverter.GetBytes((short)rightSample8), 0, 1);
                                break;
                            case 16:
                                // Scaled by 32767, so 1.0 gives 32767 and -1.0 gives -32767.
                                short leftSample16 = (short)(Math.Max(-1.0, Math.Min(1.0, leftSample)) * 0x7FFF);
                                short rightSample16 = (short)(Math.Max(-1.0, Math.Min(1.0, rightSample)) * 0x7FFF);
                                mStream.Write(BitConverter.GetBytes(leftSample16), 0, 2);
                                if (Channels > 1)
                                    mStream.Write(BitConverter.GetBytes(rightSample16), 0, 2);
                                break;
                            case 24:
                                // Scaled by 8388607 so the value fits in 24 signed bits; the first
                                // three bytes of Value's BitConverter bytes are written.
                                Int24 leftSample24 = (int)(Math.Max(-1.0, Math.Min(1.0, leftSample)) * 0x7FFFFF);
                                Int24 rightSample24 = (int)(Math.Max(-1.0, Math.Min(1.0, rightSample)) * 0x7FFFFF);
                                mStream.Write(BitConverter.GetBytes(leftSample24.Value), 0, 3);
                                if (Channels > 1)
                                    mStream.Write(BitConverter.GetBytes(rightSample24.Value), 0, 3);
                                break;
                            case 32:
                                // Scaled by int.MaxValue, so 1.0 maps to 2147483647.
                                int leftSample32 = (int)(Math.Max(-1.0, Math.Min(1.0, leftSample)) * int.MaxValue);
                                int rightSample32 = (int)(Math.Max(-1.0, Math.Min(1.0, rightSample)) * int.MaxValue);
                                mStream.Write(BitConverter.GetBytes(leftSample32), 0, 4);
                                if (Channels > 1)
                                    mStream.Write(BitConverter.GetBytes(rightSample32), 0, 4);
                                break;
                            default:
                                // Thrown on the first frame for any other depth, so no sample
                                // bytes are written for that call.
                                throw new NotSupportedException("BitsPerSample " + BitsPerSample + " not supported.");
                        }
                    }

                    // The data size is the stream length minus the 44 header bytes, and the RIFF
                    // size is the length minus the 8-byte RIFF tag and size. For 4410 stereo
                    // 16-bit frames these come to 17640 and 17676.
                    mStream.Position = mDataPosition - 4;
                    WriteInteger(mStream, (int)(mStream.Length - 44));
                    mStream.Position = mChunkSizePosition;
                    WriteInteger(mStream, (int)(mStream.Length - 8));

                    return left.Samples.Length;
                }
                finally
                {
                    // Cleared even when a write throws, so the wait in FinishRecord ends.
                    mStreamInUse = false;
                }
            }
        }

        /// <summary>
        /// Waits for any write in progress, hands the recorded stream to the base Load, then
        /// disposes it; after this, Record returns 0.
        /// </summary>
        public override void FinishRecord()
        {
            lock (this)
            {
                // Spins until mStreamInUse clears; Record sets and clears it only inside the same
                // lock.
                do
                {
                } while (mStreamInUse);

                var stream1 = this.mStream;

                Load(stream1);

                stream1.Dispose();
                mStream = null;
            }
        }

        /// <summary>
        /// Releases the underlying stream.
        /// </summary>
        public sealed override void Dispose()
        {
            if (mStream != null)
            {
                mStream.Dispose();
                mStream = null;
            }
        }

        /// <summary>
        /// Assembles four bytes little-endian whatever the machine's byte order. In the default
        /// unchecked context the top byte's product wraps, so the result is the signed value: bytes
        /// FF FF FF FF give -1. At end of stream ReadByte returns -1, and each missing byte then
        /// adds -1 times its weight.
        /// </summary>
        private int ReadInteger(Stream dis)
        {
            //reads a 32 bit integer (4 bytes), console compatible
            int[] i = new int[4];
            i[0] = dis.ReadByte();
            i[1] = dis.ReadByte() * 256;
            i[2] = dis.ReadByte() * 256 * 256;
            i[3] = dis.ReadByte() * 256 * 256 * 256;
            return (i[3] + i[2] + i[1] + i[0]);
        }

        /// <summary>
        /// Uses BitConverter's byte order, which is the machine's; it matches ReadInteger only on
        /// little-endian hosts.
        /// </summary>
        private void WriteInteger(Stream stream, int value)
        {
            byte[] data = BitConverter.GetBytes(value);
            stream.Write(data, 0, data.Length);
        }

        /// <summary>
        /// Little-endian 16-bit read; the cast keeps the low 16 bits.
        /// </summary>
        private ushort ReadUShort(Stream dis)
        {
            //reads a 16 bit integer (2 bytes), console compatible
            int[] i = new int[2];
            i[0] = dis.ReadByte();
            i[1] = dis.ReadByte() * 256;
            return (ushort)(i[1] + i[0]);
        }

        private void WriteUShort(Stream stream, ushort value)
        {
            byte[] data = BitConverter.GetBytes(value);
            stream.Write(data, 0, data.Length);
        }

        /// <summary>
        /// Decodes the data chunk into the two 16-bit buffers, sized by whole frames; a trailing
        /// partial frame is read but not decoded. Depths other than 8, 16, 24 and 32 leave every
        /// sample at 0.
        /// </summary>
        private void LoadData(Stream stream, int chunkSize)
        {
            // Guards the frame-size division below; with no format fields nothing is decoded and
            // AudioLength keeps its earlier value.
            if (Channels == 0 || BitsPerSample == 0)
                return;

            long remaining = Math.Max(stream.Length - stream.Position, 0);
            // A negative size, or one larger than the bytes left, is cut to what remains, so a
            // truncated file still loads the frames it has.
            if (chunkSize < 0 || chunkSize > remaining)
                chunkSize = (int)Math.Min(remaining, int.MaxValue);

            // For 17640 bytes of stereo 16-bit: 17640 / (2 × 2) = 4410 frames. Both buffers get
            // that length even for mono.
            AudioLength = (int)(chunkSize / (Channels * (BitsPerSample / 8.0)));
            mAudioBufferLeft = new short[AudioLength];
            mAudioBufferRight = new short[AudioLength];
            byte[] data = new byte[chunkSize];
            stream.Read(data, 0, chunkSize);

            for (int ix = 0; ix < AudioLength; ix++)
            {
                for (int ch = 0; ch < Channels; ch++)
                {
                    int val = 0;
                    int numByteBits = BitsPerSample / 8;
                    // Interleaved layout: frame ix, channel ch starts at ix × Channels × bytes +
                    // ch × bytes, so the right channel of stereo 16-bit frame 3 is at 3 × 4 + 2 =
                    // 14.
                    int pos = (ix * (Channels * (numByteBits))) + (numByteBits * ch);

                    if (BitsPerSample == 24)
                    {
                        val = Extract24Bit(data, numByteBits, pos);
                    }
                    else if (BitsPerSample == 16)
                    {
                        val = Extract16Bit(data, numByteBits, pos);
                    }
                    else if (BitsPerSample == 8)
                    {
                        val = Extract8Bit(data, numByteBits, pos);
                    }
                    else if (BitsPerSample == 32)
                    {
                        // Keeps the top 16 bits of the 32-bit sample.
                        val = BitConverter.ToInt32(data, pos) >> 16;
                    }

                    if (ch == 0)
                        mAudioBufferLeft[ix] = (short)val;
                    else if (ch == 1)
                        mAudioBufferRight[ix] = (short)val;
                }
            }
        }

        /// <summary>
        /// With byteCount 3 the bytes land in bits 8 to 31, putting the sign bit at bit 31. The
        /// arithmetic shift then sign-extends, and dividing by 256 brings the value into 16-bit
        /// range. Bytes 00 00 80 give 0x80000000, then -8388608, then -32768.
        /// </summary>
        private static int Extract24Bit(byte[] soundData, int byteCount, int channelPos)
        {
            int val = 0;
            for (int cnt = 0; cnt < byteCount; cnt++)
            {
                int index = channelPos + (cnt);
                val |= ((int)soundData[index] << ((cnt * 8) + 8));
            }
            val >>= 8;
            double div = Math.Pow(256, (double)(byteCount - 2));
            return (int)(val / div);
        }

        /// <summary>
        /// The high byte is cast to short before widening, which sign-extends it: bytes 00 80 give
        /// -32768, and bytes 34 12 give 4660 (0x1234).
        /// </summary>
        private static int Extract16Bit(byte[] soundData, int byteCount, int channelPos)
        {
            int val = 0;
            for (int cnt = 0; cnt < byteCount; cnt++)
            {
                int index = channelPos + (cnt);
                val |= ((short)((int)soundData[index] << (cnt * 8)));
            }
            return val;
        }

        /// <summary>
        /// 8-bit WAV is unsigned with 128 as zero; subtracting 128 and multiplying by 256 maps 0 to
        /// -32768 and 255 to 32512.
        /// </summary>
        private static int Extract8Bit(byte[] soundData, int byteCount, int channelPos)
        {
            int val = 0;
            for (int cnt = 0; cnt < byteCount; cnt++)
            {
                int index = channelPos + (cnt);
                val = soundData[index] - 0x80;
            }
            return val * 256;
        }

        /// <summary>
        /// Reads the nine fixed smpl fields, then the first loop record, and keeps its start and
        /// end only when its type is 0 (forward). OnLoad resets the position to the chunk end
        /// afterwards, so reads past a short chunk don't misalign the parse.
        /// </summary>
        private void LoadSmpl(Stream stream, int chunkSize)
        {
            // Found the "SMPL" chunk. Now to get the interesting Wav info
            // Manufacturer
            ReadInteger(stream);

            // Product
            ReadInteger(stream);

            // SamplePeriod
            ReadInteger(stream);

            // Midi Note
            ReadInteger(stream);

            // Midi pitch fraction
            ReadInteger(stream);

            // SMPTEFormat
            ReadInteger(stream);

            // SMPTE offset
            ReadInteger(stream);

            // Sample loops
            ReadInteger(stream);

            // Sampler Data
            ReadInteger(stream);

            // Cue Point ID
            ReadInteger(stream);

            // Loop type, only forward loops are read
            if (ReadInteger(stream) == 0)
            {
                LoopStartSample = ReadInteger(stream);    // Loop start

                LoopEndSample = ReadInteger(stream);        // Loop end

                // Fraction
                ReadInteger(stream);
                // PlayCount
                ReadInteger(stream);
            }
        }
        
        /// <summary>
        /// Returns the stored 16-bit value as a double, in -32768 to 32767, not scaled to [-1, 1].
        /// A mono file's right buffer stays all zeros, which is why channel 1 is redirected to the
        /// left.
        /// </summary>
        public override double GetSample(int channelIndex, int index)
        {
            // A mono file's one channel is also its right channel.
            if (channelIndex == 0 || Channels == 1)
                return mAudioBufferLeft[index];
            else
                return mAudioBufferRight[index];
        }

        /// <summary>
        /// Builds the description Create uses for recording: 16-bit at the engine's output sample
        /// rate.
        /// </summary>
        public override IAudioDescription CreateAudioDescriptionFromSetup(SoundEngine soundEngine)
        {
            return new WaveDescription()
            {
                // Record writes the left and right channels only.
                Channels = (byte)Math.Min(2, soundEngine.AudioManager.OutputChannels),
                Depth = 16,
                SampleRate = (int)soundEngine.AudioManager.SampleRate
            };
        }

        public override void SetDescription(WaveDescription description)
        {
        }
    }
}
