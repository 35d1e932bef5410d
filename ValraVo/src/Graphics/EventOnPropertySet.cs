/*
 * Delegate that writes a value into a property of a BaseObject.
 */
using ValraVo.Graphics.Components;

namespace ValraVo.Graphics
{
    public delegate void EventOnPropertySet(BaseObject baseObject, object value);
}
