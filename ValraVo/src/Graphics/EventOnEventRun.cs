/*
 * Delegate run with the BaseObject that an event applies to.
 */
using ValraVo.Graphics.Components;

namespace ValraVo.Graphics
{
    public delegate void EventOnEventRun(BaseObject baseObject);
}
