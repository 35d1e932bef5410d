/*
 * Delegate raised with the Listbox2Item that is currently due to be rendered.
 */
namespace ValraVo.Graphics.Components
{
    public delegate void EventOnShallRender(Listbox2Item currentItem);
}
