using ValraVo.ApplicationInterface;
using SharpDepend.Datatypes;
using SoundEngine3.AudioUtils;
using SoundEngine3.SequenceContent;
using ValraVo.TrackArea;
using ValraVo.DspPlugins;
using ValraVo.Sequencer;
using ValraVo.PageControls;

namespace ValraVo.ApplicationInterface
{
	/// <summary>
	/// Track area view that joins sequencer coordinates and selection with graphics hosting.
	/// </summary>
	public interface ITrackAreaInterface 
        : ValraVo.TrackArea.IBaseAreaInterface
        , IGraphicsHostInterface
	{
		void OnMouseCursorChange(MouseCursor cursor);
		void OnAddPattern(Pattern pattern);
		void OnRemovePattern(Pattern pattern);
		void OnPatternSelected(Pattern pattern);
		void OnPatternUpdated(Pattern pattern);
        /// <summary>
        /// newIndex is the pattern's position after the change.
        /// </summary>
        void OnPatternIndexChanged(Pattern pattern, int newIndex);
	}
}
