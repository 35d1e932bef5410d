/*
 * Describes the wave format to the engine: its name and "wav" suffix, support for both decoding
 * and encoding, header sniffing, three export settings, and a factory for WaveFile. GetSettings
 * hands out the setting objects, and SetupAudioFile turns their current enum values into a
 * WaveDescription.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using SoundEngine3.DspPlugins.Meta;

namespace SoundEngine3.AudioFile
{
    public sealed class WaveFileDescription : AudioFileDescription
    {
        public override string Name
        {
            get { return "Wave"; }
        }

        public override string FilenameType
        {
            get { return "wav"; }
        }

        public override bool SupportDecode
        {
            get { return true; }
        }

        public override bool SupportEncode
        {
            get { return true; }
        }

        private EnumParameter<Channels> channels = new EnumParameter<Channels>(null);
        private EnumParameter<Depth> depth = new EnumParameter<Depth>(null);
        private EnumParameter<SampleRate> sampleRate = new EnumParameter<SampleRate>(null);

        /// <summary>
        /// Looks for RIFF at offset 0 and WAVE at offset 8, skipping the size field between them;
        /// every path rewinds to 0, so the stream can be probed by the next description.
        /// </summary>
        public override bool FileSupported(Stream stream)
        {
            byte[] buffer = new byte[4];
            stream.Read(buffer, 0, buffer.Length);
            if (!Encoding.UTF8.GetString(buffer, 0, buffer.Length).Equals("RIFF"))
            {
                stream.Position = 0;
                stream.Flush();
                return false;
            }

            stream.Position += 4;

            stream.Read(buffer, 0, buffer.Length);
            if (!Encoding.UTF8.GetString(buffer, 0, buffer.Length).Equals("WAVE"))
            {
                stream.Position = 0;
                stream.Flush();
                return false;
            }

            stream.Position = 0;
            stream.Flush();
            return true;
        }

        /// <summary>
        /// Adds the same three parameter objects on each call and resets them to stereo, 16-bit and
        /// 44100 Hz, so earlier choices are replaced.
        /// </summary>
        public override void GetSettings(List<ParameterProperties> settings)
        {
            settings.Add(channels);
            settings.Add(depth);
            settings.Add(sampleRate);

            channels.Label = "Channels";
            channels.EnumValue = Channels.Stereo;

            depth.Label = "Depth";
            depth.EnumValue = Depth._16Bit;

            sampleRate.Label = "Sample rate";
            sampleRate.EnumValue = SampleRate._44100;
        }

        public override IAudioDescription SetupAudioFile(AudioBase audioFile)
        {
            var audioDescr = new WaveDescription();
            // The enum values equal their meaning, so the casts give 1 or 2 channels, 16, 24 or 32
            // bits, and the rate in Hz.
            audioDescr.Channels = (byte)channels.EnumValue;
            audioDescr.Depth = (byte)depth.EnumValue;
            audioDescr.SampleRate = (int)sampleRate.EnumValue;

            (audioFile as WaveFile).SetDescription(audioDescr);
            return audioDescr;
        }

        public override AudioFilePathBase CreateInstance()
        {
            return new WaveFile(this);
        }

        private enum Channels
        {
            Mono = 1,
            Stereo = 2
        }

        /// <summary>
        /// 8-bit is not offered here, though WaveFile.Record can write it.
        /// </summary>
        private enum Depth
        {
            _16Bit = 16,
            _24Bit = 24,
            _32Bit = 32
        }

        private enum SampleRate
        {
            _22050 = 22050,
            _44100 = 44100,
            _48000 = 48000
        }
    }
}
