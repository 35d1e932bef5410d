/*
 * Holds the playback state of one sounding sample. SetMidi turns a MIDI message into volume and
 * pan values, and the Last fields keep the values set alongside them. Because it is a struct,
 * changes made to a copy do not reach the original.
 */
using SoundEngine3.MIDI.Meta;

namespace SoundEngine3.AudioProcessing
{
	public struct OngoingSample : IOngoingSample
	{
		/// <summary>
		/// The starting state has unit volume and pitch and is not running.
		/// </summary>
		public static readonly OngoingSample Default = new OngoingSample() { Volyme = 1, Pitch = 1, Running = false };
		private double mStartSample;

		public double StartSample
        {
            get
            {
				return mStartSample;
            }
            set
            {
				// Negative start positions are clamped to 0.
				if (value < 0) value = 0;
				mStartSample = value;
            }
        }

        public bool Running
        {
            get;
            set;
        }

        public double Pitch
        {
            get;
            set;
        }

        public double ProcessedSamples
        {
            get;
            set;
        }

        public int UniqueId
        {
            get;
            set;
        }

        public double Volyme
        {
            get;
            set;
        }

        public double Pan
        {
            get;
            set;
        }

        public double LastVolyme
        {
            get;
            set;
        }

        public double LastPan
        {
            get;
            set;
        }

        public double LastPitch
        {
            get;
            set;
        }

        public void SetMidi(ref MidiMessage message)
        {
            // Velocity 0..127 maps to volume 0..1. The current and Last values start out equal.
            Volyme = LastVolyme = message.MidiData.Parameter2 / (double)127;
            // Pan is divided by 128, so 64 gives 0.5.
            Pan = LastPan = message.Pan / (double)128;
        }
    }
}
