/*
 * Applies a volume ramp and a stereo pan to a pair of channel buffers in place. The buffer-level
 * Process builds a VolumePanData whose steps spread the change from the previous to the new volume
 * and pan across the buffer length. The per-sample Process then derives the current values from
 * the step counter i, mixes part of one channel into the other, scales both channels and advances
 * i.
 */
using System;

namespace SoundEngine3.AudioProcessing.Algorithms
{
	public class StaticAlgorithms
	{
		public struct VolumePanData
		{
			public double step_Volyme;
			public double step_Pan;
			public double pan;
			public double pan2;
			public double _pan;
			public double _pan2;
			public double i;
			public double Volume;

            public VolumePanData(double lastVolume, double volume, double lastPan, double pan, int length)
            {
                // A zero length becomes 1 so the step division never divides by zero.
                if (length == 0)
                    length = 1;
				this.Volume = lastVolume;
			
				this.step_Volyme = (volume - lastVolume) / length;
                // Pan is halved here. Example: lastPan 0, pan 1, length 4 gives step_Pan 0.125.
                this.step_Pan = (pan - lastPan) / length * 0.5;
					this.pan = lastPan * 0.5;
					this.pan2 = Math.Abs(this.pan);
					this._pan = 1f - this.pan;
					this._pan2 = 1f - this.pan2;
					this.i = 0.0;
			}
		}

		public static void Process(double[] left, double[] right, double previousSourceVolume, double sourceVolume, double previousSourcePan, double sourcePan)
		{
			// The right buffer must be at least as long as the left one, because left.Length
			// drives both the steps and the loop.
			StaticAlgorithms.VolumePanData data = new StaticAlgorithms.VolumePanData(previousSourceVolume, sourceVolume, previousSourcePan, sourcePan, left.Length);
			for (int i = 0; i < left.Length; i++)
			{
				StaticAlgorithms.Process(ref left[i], ref right[i], ref data);
			}
		}

		public static void Process(ref double vleft, ref double vright, ref StaticAlgorithms.VolumePanData data)
		{
			double pan = data.pan + data.step_Pan * data.i;
			double volume = data.Volume + data.step_Volyme * data.i;
			// _pan and pan2 come from the starting pan, while pan ramps. Example: pan 0.25 with no
			// ramp gives vright*0.75 + vleft*0.25 and halves vleft. A pan of exactly 0 leaves the
			// channels unmixed.
			if (pan > 0.0)
			{
				vright = vright * data._pan + vleft * pan;
				vleft = vleft * (1.0 - pan * 2.0);
			}
			else if (pan < 0.0)
			{
				vleft = vleft * data._pan2 + vright * data.pan2;
				vright = vright * (1.0 - data.pan2 * 2.0);
			}
			vleft = vleft * volume;
			vright = vright * volume;
			data.i += 1.0;
		}
	}
}
