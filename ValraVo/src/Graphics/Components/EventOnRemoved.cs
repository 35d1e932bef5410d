/*
 * Delegate that receives the BaseObject that has just been removed.
 */
namespace ValraVo.Graphics.Components
{
    public delegate void EventOnRemoved(BaseObject removedObject);
}
