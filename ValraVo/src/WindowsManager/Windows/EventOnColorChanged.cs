/*
 * Delegate carrying the new colour after a colour change.
 */
using SharpDepend.Datatypes;

namespace ValraVo.WindowsManager.Windows
{
    public delegate void EventOnColorChanged(Color color);
}
