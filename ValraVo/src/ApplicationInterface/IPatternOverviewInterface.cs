/*
 * Page that hosts graphics and is told when pattern groups are added to the overview or removed
 * from it.
 */
using SoundEngine3.SequenceContent;
using ValraVo.ApplicationInterface;
using ValraVo.PageControls;

namespace ValraVo.ApplicationInterface
{
	public interface IPatternOverviewInterface
        : IGraphicsHostInterface
        , IPage
	{
		void OnAddedPatternGroup(PatternGroup patternGroup);
		void OnRemovedPatternGroup(PatternGroup patternGroup);
	}
}
