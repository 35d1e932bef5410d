using SoundEngine3.SequenceContent;
using ValraVo.TrackArea;

namespace ValraVo.ApplicationInterface
{
	/// <summary>
	/// Host view of the instrument roll: the notes of the selected pattern per track, with its
	/// transport buttons.
	/// </summary>
	public interface IInstrumentRollInterface : IPage, IBaseAreaInterface, IGraphicsHostInterface
	{
		void OnMouseCursorChange(MouseCursor cursor);
		void OnAddTrack(Track instrument);
		void OnRemoveTrack(Track instrument);
		void OnSelectTrack(Track instrument);
		void OnTrackIndexChanged(Track instrument, int newIndex);
		void OnAddPattern(Pattern pattern);
		void OnRemovePattern(Pattern pattern);
		void OnPatternSelected(Pattern pattern);
		void OnPatternUpdated(Pattern pattern);
		void OnPatternIndexChanged(Pattern pattern, int newIndex);
		void OnPermanentPatternPlay(PermanentPatternStatus playing);
		void OnEventAreaVisible(bool visible);
		void OnQuickRecordButtonStateChanged(QickRecordButtonState state);
		void OnAutoSnapToGridChanged(bool isChecked);
	}
}
