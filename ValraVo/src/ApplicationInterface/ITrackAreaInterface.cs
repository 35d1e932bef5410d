using ValraVo.ApplicationInterface;
using SharpDepend.Datatypes;
using SoundEngine3.SequenceContent;
using ValraVo.TrackArea;
using ValraVo.DspPlugins;
using ValraVo.Sequencer;
using ValraVo.PageControls;

namespace ValraVo.ApplicationInterface
{
	/// <summary>
	/// Track area view that shows the beat snaps and patterns and hosts the track area's graphics.
	/// </summary>
	public interface ITrackAreaInterface 
        : IBaseAreaInterface
        , IGraphicsHostInterface
        , IPage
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
