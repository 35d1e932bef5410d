/*
 * Delegate raised with the sender and the Listbox2Item that was selected.
 */
using System;

namespace ValraVo.Graphics.Components
{
    public delegate void EventOnSelectedListbox2Item(Object sender, Listbox2Item selectedItem);
}
