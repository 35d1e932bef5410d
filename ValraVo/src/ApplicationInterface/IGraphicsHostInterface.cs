using SharpDepend;

namespace ValraVo.ApplicationInterface
{
	/// <summary>
	/// A host view that gives the core a display to draw on.
	/// </summary>
	public interface IGraphicsHostInterface
	{
		IGraphicsDisplay CurrentGraphicsHost { get; }
	}
}
