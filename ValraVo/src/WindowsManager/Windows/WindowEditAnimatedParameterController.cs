/*
 * Controller that links one animated parameter to sequencer events. Refresh stores the state and
 * lists every event of every pattern as global, marking those that already carry the parameter as
 * used. AddEvent and RemoveEvent attach or detach the parameter on one event, update the view and
 * invoke the state's change callback.
 */
using SoundEngine3.DspPlugins.Meta;
using SoundEngine3.SequenceContent;
using RaltaTo.Core.Utils;
namespace ValraVo.WindowsManager.Windows
{
    public class WindowEditAnimatedParameterController : Controller<IWindowEditAnimatedParameter>
    {
        private IValraVoApplication mApplication;
        private ShowEditParameterAnimationState mState;
        public WindowEditAnimatedParameterController(IValraVoApplication application, IWindowEditAnimatedParameter viewer)
            : base(viewer)
        {
            mApplication = application;
        }
        public void AddEvent(Event @event)
        {
            // Adding to an event that already has the parameter does nothing, so the callback
            // fires only on real changes. Refresh must run first to set the state.
            if (@event.Parameters.Contains(mState.parameter)) return;
            @event.AddParameter(mState.parameter);
            Viewer.OnAddedUsedEvent(@event);
            mState.callsIfChanged();
        }
        public void RemoveEvent(Event @event)
        {
            if (!@event.Parameters.Contains(mState.parameter)) return;
            @event.RemoveParameter(mState.parameter);
            Viewer.OnRemovedUsedEvent(@event);
            mState.callsIfChanged();
        }
        public void Refresh(ShowEditParameterAnimationState state)
        {
            mState = state;
            Viewer.OnClearAllEvents();
            foreach (var pattern in mApplication.Core.SoundEngine.Sequencer.Patterns)
                foreach (var @event in pattern.Events)
                {
                    Viewer.OnAddedGlobalEvent(@event);
                    foreach (var param in @event.Parameters)
                        if (state.parameter == param)
                            Viewer.OnAddedUsedEvent(@event);
                }
        }
    }
}
