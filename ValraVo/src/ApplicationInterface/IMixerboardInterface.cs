using SoundEngine3.AudioContent;

namespace ValraVo.ApplicationInterface
{
	/// <summary>
	/// Host view the mixer board page draws on.
	/// </summary>
	public interface IMixerboardInterface : IPage, IGraphicsHostInterface
	{
		void OnMixerChannelUpdated(MixerChannel mixerChannel);
	}
}
