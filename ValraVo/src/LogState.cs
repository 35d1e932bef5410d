namespace ValraVo
{
	/// <summary>
	/// How a log line changes its category's text.
	/// </summary>
	public enum LogState
	{
		Append,
		Clear,
		Set
	}
}
