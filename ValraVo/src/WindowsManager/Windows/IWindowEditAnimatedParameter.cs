/*
 * Animated parameter editor that is told when events are cleared, when global events are added,
 * and when used events are added or removed.
 */
using SoundEngine3.SequenceContent;
using RaltaTo.Core.Utils;

namespace ValraVo.WindowsManager.Windows
{
	public interface IWindowEditAnimatedParameter
		: IWindowContent
		, IViewer<WindowEditAnimatedParameterController>
	{
		void OnClearAllEvents();
		void OnAddedGlobalEvent(Event @event);
		void OnAddedUsedEvent(Event @event);
		void OnRemovedUsedEvent(Event @event);
	}
}
