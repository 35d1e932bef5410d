/*
 * Track list page that is told when tracks are created, removed, selected, highlighted, updated or
 * given a new index. It also hears when a track's mixer channel index changes and when MIDI
 * activity reaches a track at a given level.
 */
using ValraVo.ApplicationInterface;
using SoundEngine3.SequenceContent;

namespace ValraVo.ApplicationInterface
{
	public interface ITracksInterface : IPage
	{
		void OnCreatedTrack(Track track);
		void OnRemoveTrack(Track track);

		void OnClearAllHighlighted();
		void OnTrackSelected(Track track);
		void OnTrackHighlighted(Track track, bool highlighted);
		void OnMixerChannelIndexChanged(Track track, int newMixerChannelIndex);
        void OnMidiSignaled(Track track, double level);
		void OnTrackUpdated(Track track);
        void OnTrackIndexChanged(Track track, int newIndex);
	}
}
