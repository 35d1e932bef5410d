/*
 * Page exposing the graphics display that video previews are drawn to.
 */
using SharpDepend;
using ValraVo.ApplicationInterface;

namespace ValraVo.ApplicationInterface
{
	public interface IVideoPreviewer : IPage
	{
		IGraphicsDisplay VideoPreviewerTarget { get; }
	}
}
