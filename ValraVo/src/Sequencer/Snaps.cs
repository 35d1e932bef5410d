/*
 * Defines grid sizes measured in beats and rounds a tick position down onto that grid; Snaps holds
 * fixed instances whose text is used when they are displayed.
 */
using SoundEngine3.SequenceContent;
namespace ValraVo.Sequencer
{
	public class Snap
	{
		/// <summary>
		/// Grid step in beats; Process multiplies it by PpqResolution to get ticks, so Bar is four
		/// beats.
		/// </summary>
		public double SnapValue { get; private set; }
		public string SnapText { get; private set; }

		public Snap(double snapValue, string snapText)
		{
			SnapValue = snapValue;
			SnapText = snapText;
		}

		/// <summary>
		/// Subtracts the remainder, so positive values round down and negative ones toward zero.
		/// Example: Beat with PpqResolution 96 turns 250 into 250 - 58 = 192, and -250 into -192. A
		/// SnapValue of 0 returns the value unchanged. NaN arises, for example, when PpqResolution
		/// is zero or the value is infinite.
		/// </summary>
		public double Process(ITimeInfo timeInfo, double value)
		{
			if (SnapValue == 0)
				return value;
			double result = value - (value % (SnapValue * timeInfo.PpqResolution));
			if (double.IsNaN(result))
				throw new System.OverflowException("Processed snap value is NaN.");
			return result;
		}

		public override string ToString()
		{
			return SnapText;
		}
	}
	public static class Snaps
	{
		public static readonly Snap Bar = new Snap(4.0, "Bar");
		public static readonly Snap Beat = new Snap(1, "Beat");
		public static readonly Snap Beat_2_in_1 = new Snap(1.0 / 2, "2/1 beat");
		public static readonly Snap Beat_3_in_1 = new Snap(1.0 / 3, "3/1 beat");
		public static readonly Snap Beat_4_in_1 = new Snap(1.0 / 4, "4/1 beat");
		public static readonly Snap Beat_8_in_1 = new Snap(1.0 / 8, "8/1 beat");
		public static readonly Snap Beat_16_in_1 = new Snap(1.0 / 16, "16/1 beat");
		public static readonly Snap NoSnap = new Snap(0, "No snap");
	}
}
