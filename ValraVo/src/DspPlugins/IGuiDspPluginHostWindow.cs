/*
 * Host window for a DSP plugin's GUI, exposing the graphics display it draws to.
 */
using SharpDepend;
using ValraVo.TrackArea;
using SoundEngine3.SequenceContent;
using ValraVo.DspPlugins;
using SoundEngine3.DspPlugins;

namespace ValraVo.DspPlugins
{
	public interface IGuiDspPluginHostWindow
	{
		IGraphicsDisplay GraphicsDisplay { get; }
	}
}
