using SoundEngine3.SequenceContent;

namespace ValraVo.ApplicationInterface
{
	/// <summary>
	/// Host view of the drum pattern roll, told of the tracks and patterns it shows.
	/// </summary>
	public interface IDrumPatternRollInterface : IPage, IGraphicsHostInterface
	{
		void OnAddTrack(Track instrument);
		void OnRemoveTrack(Track instrument);
		void OnSelectTrack(Track instrument);
		void OnTrackIndexChanged(Track track, int newIndex);
		void OnAddPattern(Pattern pattern);
		void OnRemovePattern(Pattern pattern);
		void OnPatternSelected(Pattern pattern);
		void OnPatternUpdated(Pattern pattern);
		void OnPatternIndexChanged(Pattern pattern, int newIndex);
	}
}
