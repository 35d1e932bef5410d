/*
 * Delegate raised with the sender and the ListboxItem that was selected.
 */
using System;

namespace ValraVo.Graphics.Components
{
    public delegate void EventOnSelectedListboxItem(Object sender, ListboxItem selectedItem);
}
