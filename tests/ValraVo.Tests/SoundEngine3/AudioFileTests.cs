/*
 * Checks the WAV, AIFF and Ogg readers and the WAV and AIFF writers. Files are written into memory
 * streams or built byte by byte, then read back through an AudioSampleManager with all three
 * descriptions registered. The manager picks the reader from the stream alone, as the type
 * assertions show. The tests compare sample values, lengths, rates, loop points and header fields
 * in each format's byte order. They also cover odd-sized chunks, depths the writer cannot write, a
 * full stream and a float format that must be refused.
 */
using System;
using System.IO;
using SoundEngine3.AudioContent;
using SoundEngine3.AudioFile;
using SoundEngine3.AudioProcessing;
using Xunit;

namespace ValraVo.Tests.SoundEngine3
{
    public class AudioFileTests
    {
        /// <summary>
        /// Each call builds a fresh manager, so no test shares reader state with another.
        /// </summary>
        static AudioSampleManager Registry()
        {
            var registry = new AudioSampleManager();
            registry.RegisterAudioSample(new WaveFileDescription());
            registry.RegisterAudioSample(new AiffFileDescription());
            registry.RegisterAudioSample(new NOggFileDescription());
            return registry;
        }

        /// <summary>
        /// Written in two recorded chunks as the mixer does, then read back through the registry.
        /// The header size and the first sample are checked in the byte order readers expect.
        /// </summary>
        [Theory]
        [InlineData("wav", false, 44)]
        [InlineData("aiff", true, 54)]
        public void WrittenFileReadsBackSampleExact(string type, bool bigEndian, int dataStart)
        {
            // The WAV header is little-endian and its samples start at byte 44. AIFF is
            // big-endian, with its first sample at 54.
            AudioFileDescription description = type == "wav" ? new WaveFileDescription() : new AiffFileDescription();
            // Both descriptions create a file of this base type, which provides Create, Record and
            // FinishRecord.
            var file = (AudioFileBase<WaveDescription>)description.CreateInstance();
            var stream = new MemoryStream();
            file.Create(stream, new WaveDescription { Channels = 2, SampleRate = 22050, Depth = 16 });
            // Mirrors what is written. Channel c has phase offset 0.5 + c, and the value is scaled
            // by short.MaxValue and truncated by the cast. For example, i = 0 and c = 0 give
            // sin(0.5)·0.9·32767 ≈ 14138.4, which becomes 14138.
            Func<int, int, short> expected = (c, i) => (short)(Math.Sin(i * 0.3 + c + 0.5) * 0.9 * short.MaxValue);
            Channel left = new Channel(), right = new Channel();
            left.SetBufferSize(64);
            right.SetBufferSize(64);
            // Two chunks of 64 frames. The index chunk·64 + i keeps the sine continuous across the
            // chunk boundary, giving 128 frames in all.
            for (int chunk = 0; chunk < 2; chunk++)
            {
                for (int i = 0; i < 64; i++)
                {
                    left.Samples[i] = Math.Sin((chunk * 64 + i) * 0.3 + 0.5) * 0.9;
                    right.Samples[i] = Math.Sin((chunk * 64 + i) * 0.3 + 1.5) * 0.9;
                }
                file.Record(left, right, chunk * 64, 0, 64);
            }
            // The header's size fields, checked below, are read after FinishRecord.
            file.FinishRecord();
            byte[] bytes = stream.ToArray();

            AudioFilePathBase read = Registry().CraeteAudioSampleByStream(new MemoryStream(bytes));

            Assert.IsType(file.GetType(), read);
            Assert.True(read.IsValid);
            Assert.Equal(22050, read.SourceSampleRate);
            // 128 = two chunks × 64 frames.
            Assert.Equal(128, read.Length);
            for (int i = 0; i < 128; i++)
            {
                // Reading back must match the 16-bit value exactly, with no rounding drift.
                Assert.Equal(expected(0, i), read.GetSample(0, i));
                Assert.Equal(expected(1, i), read.GetSample(1, i));
            }
            // Reads an unsigned integer of size bytes at offset at, in the format's byte order.
            // For example, bytes 0x01 0x02 read as 0x0102 big-endian and 0x0201 little-endian.
            Func<int, int, int> number = (at, size) =>
            {
                int value = 0;
                for (int b = 0; b < size; b++)
                    value |= bytes[at + b] << (8 * (bigEndian ? size - 1 - b : b));
                return value;
            };
            // Offset 4 holds the RIFF or FORM size, which is the file length less the 4-byte id
            // and the size field itself.
            Assert.Equal(bytes.Length - 8, number(4, 4));
            // The ushort cast matches number's unsigned reading of the two bytes, so a negative
            // first sample would also compare correctly.
            Assert.Equal((ushort)expected(0, 0), number(dataStart, 2));
        }

        /// <summary>8-bit WAV holds unsigned samples (silence 128), 24- and 32-bit signed ones: what is written reads back to 8-bit precision.</summary>
        [Theory]
        [InlineData(8)]
        [InlineData(24)]
        [InlineData(32)]
        public void WaveOfEachDepthReadsBackWhatWasWritten(byte depth)
        {
            var file = (WaveFile)new WaveFileDescription().CreateInstance();
            var stream = new MemoryStream();
            file.Create(stream, new WaveDescription { Channels = 2, SampleRate = 8000, Depth = depth });
            Channel left = new Channel(), right = new Channel();
            left.SetBufferSize(64);
            right.SetBufferSize(64);
            for (int i = 0; i < 64; i++)
                left.Samples[i] = Math.Sin(i * 0.3) * 0.9;
            file.Record(left, right, 0, 0, 64);
            file.FinishRecord();

            AudioFilePathBase read = Registry().CraeteAudioSampleByStream(new MemoryStream(stream.ToArray()));

            Assert.Equal(64, read.Length);
            for (int i = 0; i < 64; i++)
            {
                // Dividing by 32768 puts the reading on the written sample's scale. The 1/128
                // tolerance is one 8-bit step, the coarsest of the three depths.
                Assert.InRange(read.GetSample(0, i) / 32768 - left.Samples[i], -1 / 128.0, 1 / 128.0);
                Assert.Equal(0, read.GetSample(1, i));
            }
        }

        /// <summary>Odd-sized chunks (with their pad byte) before and after an 18-byte format chunk, as other writers make them, read the same.</summary>
        [Fact]
        public void WaveWithOddChunksAroundALongerFormatChunkReadsTheSame()
        {
            // Holds 8000 frames, as the length check below shows.
            byte[] written = global::ValraVo.Tests.Dsp.BuiltInDspTests.Wav(8000);
            var other = new MemoryStream();
            // Copies the 12-byte RIFF/WAVE header.
            other.Write(written, 0, 12);
            // A JUNK chunk of odd size 3: 8 header bytes, 3 data bytes and 1 pad byte make 12.
            other.Write(new byte[] { (byte)'J', (byte)'U', (byte)'N', (byte)'K', 3, 0, 0, 0, 0, 0, 0, 0 });
            // A fmt chunk declared as 18 bytes: the 16-byte body copied next, then 2 extra zero
            // bytes.
            other.Write(new byte[] { (byte)'f', (byte)'m', (byte)'t', (byte)' ', 18, 0, 0, 0 });
            other.Write(written, 20, 16);
            other.Write(new byte[2]);
            // A LIST chunk after the format, again odd-sized with its pad byte.
            other.Write(new byte[] { (byte)'L', (byte)'I', (byte)'S', (byte)'T', 3, 0, 0, 0, 0, 0, 0, 0 });
            // Everything from offset 36 onward: the data chunk header and the samples.
            other.Write(written, 36, written.Length - 36);

            AudioFilePathBase expected = Registry().CraeteAudioSampleByStream(new MemoryStream(written));
            AudioFilePathBase read = Registry().CraeteAudioSampleByStream(new MemoryStream(other.ToArray()));

            Assert.True(read.IsValid);
            Assert.Equal(8000, read.Length);
            // Checks every seventh sample against the plain file.
            for (int i = 0; i < 8000; i += 7)
                Assert.Equal(expected.GetSample(0, i), read.GetSample(0, i));
        }

        /// <summary>A mono WAV holds one sample a frame: a second of a 440 Hz tone reads back a second long at 440 Hz, on both sides.</summary>
        [Fact]
        public void MonoWaveReadsBackAtItsLengthAndPitch()
        {
            var file = (WaveFile)new WaveFileDescription().CreateInstance();
            var stream = new MemoryStream();
            // Mono 8-bit at 11025 Hz, so one second is 11025 one-byte frames.
            file.Create(stream, new WaveDescription { Channels = 1, SampleRate = 11025, Depth = 8 });
            Channel left = new Channel(), right = new Channel();
            left.SetBufferSize(11025);
            right.SetBufferSize(11025);
            for (int i = 0; i < 11025; i++)
                left.Samples[i] = Math.Sin(2 * Math.PI * 440 * i / 11025) * 0.9;
            file.Record(left, right, 0, 0, 11025);
            file.FinishRecord();

            AudioFilePathBase read = Registry().CraeteAudioSampleByStream(new MemoryStream(stream.ToArray()));

            Assert.Equal(11025, read.Length);
            double[] samples = new double[11025];
            for (int i = 0; i < samples.Length; i++)
                samples[i] = read.GetSample(0, i);
            // Pitch is measured over the whole second and must fall within 5 Hz of 440.
            Assert.InRange(EngineRig.Frequency(samples, 0, 11025, 11025), 435, 445);
            // The mono file reads the same on channel 1 as on channel 0.
            Assert.Equal(samples[100], read.GetSample(1, 100));
        }

        /// <summary>A take stopped before its first buffer is an empty file whose RIFF size counts its header.</summary>
        [Fact]
        public void EmptyWaveTakeHasAConsistentHeader()
        {
            var file = (WaveFile)new WaveFileDescription().CreateInstance();
            var stream = new MemoryStream();
            file.Create(stream, new WaveDescription { Channels = 2, SampleRate = 8000, Depth = 16 });
            // FinishRecord is called with no Record before it.
            file.FinishRecord();

            byte[] bytes = stream.ToArray();
            // The RIFF size at offset 4 is little-endian and must equal the length less 8, even
            // with no data.
            Assert.Equal(bytes.Length - 8, BitConverter.ToInt32(bytes, 4));
        }

        /// <summary>A Record that writes nothing, with no stream, at a depth the writer has no form for or on a full stream, leaves the file not recording, so FinishRecord ends.</summary>
        [Theory]
        [InlineData("aiff", 0)]
        [InlineData("wav", 12)]
        [InlineData("aiff", 12)]
        [InlineData("wav", 16)]
        [InlineData("aiff", 16)]
        public void RecordThatWritesNothingLeavesTheFileNotRecording(string type, byte depth)
        {
            AudioFileDescription description = type == "wav" ? new WaveFileDescription() : new AiffFileDescription();
            var file = (AudioFileBase<WaveDescription>)description.CreateInstance();
            Channel left = new Channel(), right = new Channel();
            left.SetBufferSize(4);
            right.SetBufferSize(4);

            // Depth 0 stands for no Create at all: Record then has no stream and returns 0.
            if (depth > 0)
            {
                var format = new WaveDescription { Channels = 2, SampleRate = 8000, Depth = depth };
                // At 16 bits the stream has room for the header alone, as on a full disk.
                var header = new MemoryStream();
                ((AudioFileBase<WaveDescription>)description.CreateInstance()).Create(header, format);
                // At 16 bits the MemoryStream wraps a fixed byte array sized to the header, so
                // growing it throws NotSupportedException. At 12 bits the writer has no form and
                // throws the same exception.
                file.Create(depth == 16 ? new MemoryStream(new byte[header.Length]) : new MemoryStream(), format);
                Assert.Throws<NotSupportedException>(() => file.Record(left, right, 0, 0, 4));
            }
            else
                Assert.Equal(0, file.Record(left, right, 0, 0, 4));

            // Whichever way Record ended, the file must not be left recording.
            Assert.False(file.IsRecording);
        }

        /// <summary>AIFF from other writers: a mono file is heard on both sides, and 32-bit samples read at 16-bit precision.</summary>
        [Theory]
        [InlineData(1, 16, new byte[] { 0x10, 0, 0xE0, 0 }, new short[] { 4096, 4096, -8192, -8192 })]
        [InlineData(2, 32, new byte[] { 0x40, 0, 0, 0, 0xC0, 0, 0, 0 }, new short[] { 16384, -16384 })]
        public void AiffOfOtherFormsReadsItsSamples(byte channels, byte depth, byte[] data, short[] expected)
        {
            // Frames are data bytes divided by bytes per frame. Mono 16-bit with 4 bytes gives 2
            // frames; stereo 32-bit with 8 bytes gives 1.
            int frames = data.Length / (channels * depth / 8);
            var aiff = new MemoryStream();
            // The FORM size is 46 + data: "AIFF" (4), the COMM chunk (26), the SSND header (8),
            // and its offset and block size (8).
            aiff.Write(new byte[] { (byte)'F', (byte)'O', (byte)'R', (byte)'M', 0, 0, 0, (byte)(46 + data.Length), (byte)'A', (byte)'I', (byte)'F', (byte)'F' });
            // COMM holds 18 bytes: channels, the frame count, the depth and a ten-byte
            // extended-float rate, all big-endian.
            aiff.Write(new byte[] { (byte)'C', (byte)'O', (byte)'M', (byte)'M', 0, 0, 0, 18, 0, channels, 0, 0, 0, (byte)frames, 0, depth, 0x40, 0x0B, 0xFA, 0, 0, 0, 0, 0, 0, 0 });
            // The SSND size covers its zero offset and block size fields (8) plus the samples.
            aiff.Write(new byte[] { (byte)'S', (byte)'S', (byte)'N', (byte)'D', 0, 0, 0, (byte)(8 + data.Length), 0, 0, 0, 0, 0, 0, 0, 0 });
            aiff.Write(data);

            AudioFilePathBase read = Registry().CraeteAudioSampleByStream(new MemoryStream(aiff.ToArray()));

            Assert.IsType<AiffFile>(read);
            Assert.Equal(frames, read.Length);
            for (int i = 0; i < frames; i++)
            {
                // expected lists left and right per frame. In the mono case each value appears
                // twice, for example 0x1000 read as 4096 on both sides. The 32-bit 0x40000000
                // reads as 16384.
                Assert.Equal(expected[2 * i], read.GetSample(0, i));
                Assert.Equal(expected[2 * i + 1], read.GetSample(1, i));
            }
        }

        /// <summary>A WAV whose extensible format holds float samples is refused, as a plain float WAV is, and not read as integers.</summary>
        [Fact]
        public void ExtensibleFloatWaveIsRefused()
        {
            var wav = new MemoryStream();
            wav.Write(new byte[] { (byte)'R', (byte)'I', (byte)'F', (byte)'F', 68, 0, 0, 0, (byte)'W', (byte)'A', (byte)'V', (byte)'E' });
            // Format tag 0xFFFE marks the extensible form; its subformat field begins with 3, the
            // float format code.
            wav.Write(new byte[] { (byte)'f', (byte)'m', (byte)'t', (byte)' ', 40, 0, 0, 0, 0xFE, 0xFF, 2, 0, 0x40, 0x1F, 0, 0, 0, 0xFA, 0, 0, 8, 0, 32, 0, 22, 0, 32, 0, 3, 0, 0, 0 });
            wav.Write(new byte[] { 3, 0, 0, 0, 0, 0, 0x10, 0, 0x80, 0, 0, 0xAA, 0, 0x38, 0x9B, 0x71 });
            wav.Write(new byte[] { (byte)'d', (byte)'a', (byte)'t', (byte)'a', 8, 0, 0, 0 });
            // One stereo frame of two 32-bit floats.
            wav.Write(BitConverter.GetBytes(0.25f));
            wav.Write(BitConverter.GetBytes(-0.25f));

            AudioFilePathBase read = Registry().CraeteAudioSampleByStream(new MemoryStream(wav.ToArray()));

            // Refused outright: invalid, with no samples.
            Assert.False(read.IsValid);
            Assert.Equal(0, read.Length);
        }

        [Fact]
        public void OggFileIsDecodedWithItsLoopPoints()
        {
            AudioFilePathBase ogg;
            // Read from the test output directory.
            using (var stream = File.OpenRead(Path.Combine(AppContext.BaseDirectory, "SoundEngine3", "Data", "tone.ogg")))
                ogg = Registry().CraeteAudioSampleByStream(stream);

            Assert.IsType<NOggFile>(ogg);
            Assert.Equal(8000, ogg.SourceSampleRate);
            Assert.Equal(2000, ogg.Length);
            // The loop start and end come from the file itself.
            Assert.Equal(100, ogg.LoopStartSample);
            Assert.Equal(1500, ogg.LoopEndSample);
            double[] left = new double[2000];
            for (int i = 0; i < left.Length; i++)
                left[i] = ogg.GetSample(0, i);
            // Measures between frames 100 and 1900 to keep the file's edges out of the estimate.
            Assert.InRange(EngineRig.Frequency(left, 100, 1900, 8000), 435, 445);
        }
    }
}
