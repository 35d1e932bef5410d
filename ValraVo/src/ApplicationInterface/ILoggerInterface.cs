namespace ValraVo.ApplicationInterface
{
	/// <summary>
	/// Host view of the logs, one tab per category.
	/// </summary>
	public interface ILoggerInterface : IPage
	{
		void CommonLog(string category, LogState state, string log);
	}
}
