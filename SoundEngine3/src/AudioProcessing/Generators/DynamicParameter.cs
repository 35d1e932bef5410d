using System.Linq;

namespace SoundEngine3.AudioProcessing.Generators
{
	/// <summary>
	/// The value can used from the audio processor thread to control
	/// soundengine processing in realtime midi player
	/// </summary>
	public class DynamicParameter
	{
		/// <summary>
		/// One value shared between control code and the audio thread.
		/// </summary>
		public double Value { get; set; }
	}
}
