/*
 * Describes WAVE audio: format codes stored as ushort values, plus a description holding channel
 * count, sample rate and bit depth.
 */
using System;

namespace SoundEngine3.AudioFile
{
    public enum WaveAudioFormat : ushort
    {
        PCM = 0x0001,
        ADPCM = 0x0002,
        MSADPCM = 0x0003,
        IEEE_FLOAT = 0x0003,
        EXTENSIBLE = 0xFFFE,
        Ogg = 0x678F,
    }

    public struct WaveDescription : IAudioDescription
    {
        public Byte Channels;
        public int SampleRate;
        public Byte Depth;
    }
}
