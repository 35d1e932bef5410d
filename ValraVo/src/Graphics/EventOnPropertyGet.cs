/*
 * Delegate that reads a property value from a BaseObject.
 */
using ValraVo.Graphics.Components;

namespace ValraVo.Graphics
{
    public delegate object EventOnPropertyGet(BaseObject baseObject);
}
