using System;
using System.Collections.Generic;
using System.Linq;

namespace PrireNex_Port.Conversions
{
    class MidiFormat
    {
        int[] header = new int[] { 77, 84, 104, 100, 0, 0, 0, 6, 0, 1, 0, 1, 0, 16 };
        int[] track = new int[] { 77, 84, 114, 107 };
        int[] footer = new int[] { 1, 255, 47, 0 };
        int[] tempoEvent = new int[] { 0, 255, 81, 3, 15, 66, 64 };
        int[] keySigEvent = new int[] { 0, 255, 89, 2, 0, 0 };
        int[] timeSigEvent = new int[] { 0, 255, 88, 4, 4, 2, 48, 8 };
        
        int mBpm;
        int mDivision;
        public List<MidiFormatTrackData> TrackDataEvents;
        
        public MidiFormat()
        {
            TrackDataEvents = new List<MidiFormatTrackData>();
        }

        public void SetTempo(int value)
        {
            // With invert, data[0] is the lowest byte, so the event gets the value high byte
            // first. Example: 500000 gives tempoEvent[4..6] = 7, 161, 32. Only the low three bytes
            // are kept.
            byte[] data = ConvertIntToByteArray(value, 3, true);
            tempoEvent[6] = data[0];
            tempoEvent[5] = data[1];
            tempoEvent[4] = data[2];
        }

        /// <summary>
        /// 500000 = 120BPM
        /// </summary>
        public void SetBPM(double bpm)
        {
            // Example: 140 BPM gives 500000 * 120 / 140 = 428571. This only changes the tempo
            // event bytes; the BPM getter keeps its last set value.
            var bpms = (int)(500000 * (120.0 / bpm));
            SetTempo(bpms);
        }

        public int BPM
        {
            get { return mBpm; }
            set
            {
                mBpm = value;
                int bpms = (int)(500000 * (120.0 / value));
                SetTempo(bpms);
            }
        }

        public int Division
        {
            get { return mDivision; }
            set
            {
                // Division must fit the two header bytes at indexes 12 and 13. Negative values are
                // not checked.
                if (value > ushort.MaxValue) 
                    throw new Exception("Division support up to " + ushort.MaxValue);
                mDivision = value;
                // Example: 480 stores 224 here and 1 in header[12]. The ints are cut to bytes only
                // when written.
                header[13] = value;
                header[12] = value >> 8;
            }
        }

        public void WriteToFile(System.IO.Stream stream)
        {
            // The track count is taken from TrackDataEvents at every write, so tracks added after
            // construction are counted. Big endian output: data[0] is the high byte. A count above
            // 65535 loses its high bits.
            byte[] data = ConvertIntToByteArray(TrackDataEvents.Count, 2, false);
            header[11] = data[1];
            header[10] = data[0];

            byte[] hData = intArrayToByteArray(header);
            stream.Write(hData, 0, hData.Length);
            WriteTracks(stream);
        }

        public void WriteTracks(System.IO.Stream fos)
        {
            try
            {
                int i = -1;
                foreach (var track in TrackDataEvents)
                {
                    byte[] bData = null;
                    ++i;
                    bData = intArrayToByteArray(this.track);  // First TRACK LOGO
                    fos.Write(bData, 0, bData.Length);
                    // The chunk length is written before the chunk body, so it is summed here from
                    // exactly the arrays written below. If an array is added to the body, it must
                    // be counted here too.
                    int len = ((tempoEvent.Length + keySigEvent.Length + timeSigEvent.Length + footer.Length) + track.TrackNameData.Length);
                    for (int j = 0; j < track.playEvents.Count; j++)
                    {
                        len += playEventToByteArray(track.playEvents[j]).Length;
                    }
                    // Only two length bytes carry data, and the first two are always 0. Example:
                    // len 300 gives bt1 = 1 and bt2 = 44. From 65536 up, bt1 no longer fits in its
                    // byte.
                    int bt1 = len / 256;
                    int bt2 = len - (bt1 * 256);
                    fos.WriteByte(0);
                    fos.WriteByte(0);
                    fos.WriteByte((byte)bt1);
                    fos.WriteByte((byte)bt2);
                    
                    // The body order is name, tempo, key signature, time signature, play events,
                    // then footer. Every track gets the same shared tempo and signature events.
                    bData = intArrayToByteArray(track.TrackNameData);
                    fos.Write(bData, 0, bData.Length);


                    bData = intArrayToByteArray(tempoEvent);
                    fos.Write(bData, 0, bData.Length);

                    bData = intArrayToByteArray(keySigEvent);
                    fos.Write(bData, 0, bData.Length);
                    
                    bData = intArrayToByteArray(timeSigEvent);
                    fos.Write(bData, 0, bData.Length);

                    for (int j = 0; j < track.playEvents.Count; j++)
                    {
                        bData = playEventToByteArray(track.playEvents[j]);
                        fos.Write(bData, 0, bData.Length);
                    }
                    bData = intArrayToByteArray(footer);
                    fos.Write(bData, 0, bData.Length);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
               
        /// <summary>
        /// A play event's delta (its first int) as a variable-length quantity, 7 bits a byte with
        /// the high bit set on all but the last (200 gives 129, 72), then its other ints as bytes.
        /// </summary>
        private static byte[] playEventToByteArray(int[] playEvent)
        {
            var bytes = new List<byte>();
            int delta = playEvent[0];
            for (int shift = 28; shift > 0; shift -= 7)
            {
                if (delta >> shift != 0)
                    bytes.Add((byte)(0x80 | (delta >> shift) & 0x7F));
            }
            bytes.Add((byte)(delta & 0x7F));
            for (int i = 1; i < playEvent.Length; i++)
                bytes.Add((byte)playEvent[i]);
            return bytes.ToArray();
        }

        /// <summary>
        /// Every int becomes a single byte holding only its low 8 bits, so notes and name
        /// characters above 255 are truncated.
        /// </summary>
        private static byte[] intArrayToByteArray(int[] ints)
        {
            int length = ints.Length;
            byte[] val = new byte[ints.Length];
            for (int i = 0; i < length; i++)
            {
                val[i] = (byte)ints[i];
            }
            return val;
        }

        /// <summary>
        /// Will get the byte array of a number
        /// </summary>
        /// <remarks>If length is less thatn the value, there are issues!</remarks>
        /// <example>
        ///		byte[] val = ConvertIntToByteArray(1, 2);
        ///		val[0] = 0
        ///		val[1] = 1
        /// </example>
        /// <param name="value">a value</param>
        /// <param name="length">the length of how many bytes you want back</param>
        /// <returns></returns>
        private static byte[] ConvertIntToByteArray(int value, int length, bool invert)
        {
            var retVal = new byte[length];
            if (invert)
            {
                for (int i = 0; i < length; i++)
                {
                    int bits = (retVal.Length - 1 - i) * 8;
                    retVal[(length - i) - 1] = (byte)(value >> bits);
                }
            }
            else
            {
                for (int i = 0; i < length; i++)
                {
                    int bits = (retVal.Length - 1 - i) * 8;
                    retVal[i] = (byte)(value >> bits);
                }
            }
            return retVal;
        }
    }

    class MidiFormatTrackData
    {
        public string TrackName;
        public int[] TrackNameData = new int[] { 0, 255, 3, 0 };
        public List<int[]> playEvents = new List<int[]>();

        public MidiFormatTrackData(string trackname)
        {
            // TrackName and TrackNameData are both set from the same string here. A null name
            // throws when its Length is read.
            SetTrackName(TrackName = trackname);
            
        }

        /// <summary>
        /// Make sure this is called at the beginning of the track, if need be.
        /// </summary>
        /// <param name="trackname"></param>
        public void SetTrackName(string trackname)
        {
            // Index 3 holds the character count. Calling this again keeps only the first four
            // entries, so the previous name is replaced, not appended.
            TrackNameData[3] = trackname.Length;
            int[] data = new int[TrackNameData.Length + trackname.Length];
            data[0] = TrackNameData[0];
            data[1] = TrackNameData[1];
            data[2] = TrackNameData[2];
            data[3] = TrackNameData[3];
            // Copy trackname chars as ints to the rest of the array data[ 4 -> X ]
            for (int i = 0; i < trackname.Length; i++)
            {
                data[4 + i] = (int)trackname[i];
            }
            TrackNameData = data;
        }

        public void noteOn(int delta, int note, int velocity)
        {
            // The layout is delta, status, note, velocity. Like noteOff, it always uses channel 0.
            int[] nd = new int[4];
            nd[0] = delta;
            nd[1] = 144;
            nd[2] = note;
            nd[3] = velocity;
            playEvents.Add(nd);
        }

        public void noteOff(int delta, int note)
        {
            int[] nd = new int[4];
            nd[0] = delta;
            nd[1] = 128; // Note Off Event! 80H, channel 0, note is 0-127, velocity is 0 and it would appear the value is ignored anyway.
            nd[2] = note;
            nd[3] = 0;
            playEvents.Add(nd);
        }

        public void progChange(int prog)
        {
            int[] nd = new int[3];
            nd[0] = 0;

            nd[1] = 192; // c0, channel 0
            nd[2] = prog;
            playEvents.Add(nd);
        }

        /// <summary>
        /// The note starts at the current position and stops duration ticks later.
        /// </summary>
        public void noteOnOffNow(int duration, int note, int velocity)
        {
            noteOn(0, note, velocity);
            noteOff(duration, note);
        }

        /// <summary>
        /// Play a sequence of notes. First value is the note, second is the length. Don't use negative notes.
        /// Pause is done by using a pause as forward delta to the next note. Note that it is in addition to the delta already added in the note.
        /// Pause: new int[]{-1, 100} Will pause 100 samples just here.
        /// </summary>
        /// <param name="sequence"></param>
        public void noteSequenceFixedVelocity(int[] sequence, int velocity)
        {
            // Consecutive pauses add up. Example: {-1, 100, -1, 20, 60, 50} writes note 60 on at
            // delta 120 and off at delta 50. A trailing pause has no note to carry it and is
            // dropped. An odd-length array throws on the missing length.
            bool nextNoteDelta = false;
            int delta = 0;
            for (int i = 0; i < sequence.Length; i += 2)
            {
                int note = sequence[i];
                int length = sequence[i + 1];
                if (note < 0)
                {
                    delta += length;
                    nextNoteDelta = true;
                }
                else
                {
                    if (nextNoteDelta)
                    {
                        noteOn(delta, note, velocity);
                        noteOff(length, note);
                    }
                    else
                    {
                        noteOn(0, note, velocity);
                        noteOff(length, note);
                    }
                    delta = 0;
                    nextNoteDelta = false;
                }
            }
        }
    }
}
