namespace ValraVo
{
	/// <summary>
	/// A part of the core that is set up with the application once the core exists.
	/// </summary>
	public interface IInternalEngineClass
	{
		void Initialize(IValraVoApplication application);
	}
}
