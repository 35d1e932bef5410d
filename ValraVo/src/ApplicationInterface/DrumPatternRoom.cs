namespace ValraVo.ApplicationInterface
{
	/// <summary>
	/// The panel the drum pattern roll shows.
	/// </summary>
	public enum DrumPatternRoom
	{
		DrumPad,
		Piano
	}
}
