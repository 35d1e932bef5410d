namespace ValraVo
{
	/// <summary>
	/// What recording does at the end of the cycle: stop, or start a new take.
	/// </summary>
	public enum RecordModeEnum
	{
		Once,
		Loop
	}
}
