/*
 * Shows a vertical list of ListboxItem panels inside a ScrollPanel that fills the listbox, with a
 * translucent light blue selector panel marking the chosen item. AddItem stacks each item's panel
 * below the previous one using a running height, which also sets the scroll area height. Presses
 * are first offered to the item panels, from last to first. On release, vertical movement under 10
 * counts as a tap: the item under the pointer becomes selected and OnSelectedListboxItem fires.
 * Render keeps the selector matched to the selected item every frame, while Clear and OnRemoving
 * reset the list and detach handlers.
 */
using System;
using System.Collections.Generic;

using SharpDepend.Datatypes;
using SharpDepend;
using ValraVo.Graphics.EntityProperties;
using ValraVo.Graphics.GUI;

namespace ValraVo.Graphics.Components
{
    /// <summary>
    /// This is a listbox, it contains all the listboxitems and handles selection logic
    /// </summary>
    public class Listbox : Panel
    {
        /// <summary>
        /// Raised by SelectIndex(int) and by a tap, each time with the selected item, even when the
        /// same index is selected again.
        /// </summary>
        public event EventOnSelectedListboxItem OnSelectedListboxItem;
        /// <summary>
        /// Child scroll panel that owns the item panels and the selector.
        /// </summary>
        private ScrollPanel m_swipePanel;

        private List<ListboxItem> m_items = new List<ListboxItem>();
        /// <summary>
        /// Item count cached by update(); the tap loop on release checks only this many items.
        /// </summary>
        private int m_count;

        /// <summary>
        /// -1 means no selection; RemoveItem adjusts it so it keeps pointing at the same item.
        /// </summary>
        private int m_selectedItemIndex;

        /// <summary>
        /// Get how many items are registered in the listbox
        /// </summary>
        public int Count { get { return m_items.Count; } }
        public IEnumerable<ListboxItem> Items { get { return m_items; } }

        /// <summary>
        /// The scroll panel is sized 100 by 100 in percent so it fills the listbox. Its area starts
        /// 10000 tall until the first update() sets it to the stacked item height.
        /// </summary>
        public Listbox(BasicGuiManager engineCore, bool isPart)
            : base(engineCore, isPart)
        {
            BackgroundColor = SharpDepend.Datatypes.Color.White;
            m_selectedItemIndex = -1;

            m_swipePanel = new ScrollPanel(engineCore, true);
            m_swipePanel.BackgroundColor = Color.Transparent;
            m_swipePanel.DimensionInProcent = true;
            m_swipePanel.Width = 100f;
            m_swipePanel.Height = 100f;
            m_swipePanel.setLockedWidth(true);

            m_swipePanel.setAreaHeight(10000f);
            m_swipePanel.setBackgroundColor(SharpDepend.Datatypes.Color.Transparent);

            // Press, move and release on the scroll panel drive the forwarding to items and tap
            // selection; OnRemoving removes the same three handlers.
            m_swipePanel.Events.OnMousePressing2 += new EventOnMousePressedAction(m_swipePanel_OnMousePressing);
            m_swipePanel.Events.OnMouseMoving += new EventOnMouseAction(Listbox_OnMouseMoving);

            m_swipePanel.Events.OnMouseUnpressing += new EventOnMouseAction(m_swipePanel_OnMouseUnpressing);

            m_swipePanel.Touchable = true;

            AddPart(m_swipePanel);

            m_selector = new Panel(engineCore, true);
            Color select_color = Color.LightBlue;
            // An alpha of 120 keeps the selected item visible beneath the highlight.
            select_color.A = 120;
            m_selector.BackgroundColor = select_color;
            m_selector.Visible = false;

            // The selector lives inside the scroll panel so it scrolls along with the items.
            m_swipePanel.AddPart(m_selector);
        }

        public Listbox(BasicGuiManager engineCore)
            : this(engineCore, false)
        {
        }

        /// <summary>
        /// Removing the handlers with new delegate instances works because delegates compare equal
        /// by target and method. Clear then detaches the item panels before the base removal runs.
        /// </summary>
        public override void OnRemoving()
        {
            m_swipePanel.Events.OnMousePressing2 -= new EventOnMousePressedAction(m_swipePanel_OnMousePressing);
            m_swipePanel.Events.OnMouseMoving -= new EventOnMouseAction(Listbox_OnMouseMoving);

            m_swipePanel.Events.OnMouseUnpressing -= new EventOnMouseAction(m_swipePanel_OnMouseUnpressing);

            Clear();

            base.OnRemoving();
        }

        public override void LoadEntityProperties()
        {
            base.LoadEntityProperties();

            // Lifts the size limits after the base properties load, so the listbox can be resized
            // freely.
            MinHeight = 0;
            MinWidth = 0;
            MaxHeight = 9999999999;
            MaxWidth = 9999999999;
        }

        public void SetBackgroundColor(Color callbackData)
        {
            m_swipePanel.setBackgroundColor(callbackData);
        }

        private Color getBackgroundColor()
        {
            return m_swipePanel.getBackgroundColor();
        }

        private string m_textureFilename;

        /// <summary>
        /// Load failures are logged rather than thrown; the filename is kept even when loading
        /// fails.
        /// </summary>
        private void setTexture(ref object callbackData)
        {
            try
            {
                m_textureFilename = (string)callbackData;
                m_swipePanel.Texture = EngineCore.FileManager.LoadTexture2(m_textureFilename);
            }
            catch (Exception c)
            {
                Log.Error(this, "Could set texture. " + c.Message);
            }
        }

        private object getTexture()
        {
            // Reports the literal string NULL when no texture was set.
            if (m_textureFilename == null) { return "NULL"; }
            return m_textureFilename;
        }

        #region receivers

        /// <summary>
        /// Running bottom of the stacked items, used as the next item's Y and as the scroll area
        /// height. Only Clear resets it.
        /// </summary>
        private double _last_height = 0;

        /// <summary>
        /// True while a drag is tracked; false when an item panel took the press.
        /// </summary>
        private bool m_mouse_down;
        private double m_mouse_start_y;

        /// <summary>
        /// Event that called when the scrollpanel has been mouse pressed,
        /// we check wich item was pressed and return true if we pressed one of them.
        /// </summary>
        /// <param name="sender"></param>
        /// <returns></returns>
        private bool m_swipePanel_OnMousePressing(object sender, double x, double y, int id)
        {
            // Records where the press began so the release can tell a tap from a swipe.
            m_mouse_down = true;
            m_mouse_start_y = y;
            // The most recently added items are asked first. The first panel that accepts the
            // press ends the search and turns off drag tracking.
            for (int i = m_items.Count - 1; i >= 0; i--)
            {
                if (m_items[i].ItemPanel.MouseDown(x, y, id))
                {
                    m_mouse_down = false;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Acts only when no drag is tracked, which happens after an item took the press. It
        /// forwards this move to every item, then starts tracking from this point. Later moves in
        /// the same press are therefore not forwarded, and the tap distance on release is measured
        /// from here.
        /// </summary>
        private void Listbox_OnMouseMoving(object sender, double x, double y, int id)
        {
            if (!m_mouse_down)
            {
                foreach (ListboxItem item in m_items)
                {
                    item.ItemPanel.MouseMove(x, y, id);
                }

                m_mouse_start_y = y;
                m_mouse_down = true;
            }
        }

        private void m_swipePanel_OnMouseUnpressing(object sender, double x, double y, int id)
        {
            // Every item gets MouseUp first, whether or not the gesture turns out to be a tap.
            foreach (ListboxItem item in m_items)
            {
                item.ItemPanel.MouseUp(x, y, id);
            }

            // Vertical travel under 10 counts as a tap: pressing at y 100 and releasing at 106
            // selects, while releasing at 115 does not.
            if (Math.Abs(y - m_mouse_start_y) < 10)
            {
                // The loop does not stop at the first hit, so if panels overlap, the last one
                // under the pointer wins and the event fires once per hit.
                for (int i = 0; i < m_count; i++)
                {
                    Panel panel = m_items[i].ItemPanel;
                    if (panel.IsMouseOver(x, y, id))
                    {
                        m_selector.Visible = true;
                        // Adds the scroll area's Y offset to the item's Y; Render later resets the
                        // selector to the item's own Y.
                        m_selector.Y = m_swipePanel.getAreaPosition().Y + panel.Y;
                        m_selector.Height = panel.Height;

                        m_selectedItemIndex = i;
                        if (OnSelectedListboxItem != null)
                        {
                            OnSelectedListboxItem(this, m_items[m_selectedItemIndex]);
                        }
                    }
                }
            }

            m_mouse_down = false;
        }

        #endregion

        /// <summary>
        /// Selects the first item whose panel Tag equals the given tag, skipping items that lack an
        /// ItemObject or a panel. If nothing matches, the selection is left unchanged.
        /// </summary>
        public void SelectIndex(object tag)
        {
            for (int i = 0; i < m_items.Count; i++)
            {
                var item = m_items[i];
                if (item.ItemObject != null && item.ItemPanel != null)
                {
                    if (item.ItemPanel.Tag.Equals(tag))
                    {
                        SelectIndex(i);
                        break;
                    }
                }
            }
        }


        private Panel m_selector;

        /// <summary>
        /// -1, or an index at or beyond Count, hides the selector and clears the selection. A valid
        /// index moves the selector over that item and raises the event even if the item was
        /// already selected.
        /// </summary>
        public void SelectIndex(int index)
        {
            if (index == -1)
            {
                m_selector.Visible = false;
                m_selectedItemIndex = -1;
            }
            else
            {
                if (index < m_items.Count)
                {
                    Panel ent = m_items[index].ItemPanel;

                    m_selector.Visible = true;
                    m_selector.Y = ent.Y;
                    m_selector.Height = ent.Height;
                    m_selectedItemIndex = index;

                    if (OnSelectedListboxItem != null)
                    {
                        OnSelectedListboxItem(this, m_items[index]);
                    }
                }
                else
                {
                    m_selector.Visible = false;
                    m_selectedItemIndex = -1;
                }
            }
        }

        public int GetSelectedIndex()
        {
            return m_selectedItemIndex;
        }

        /// <summary>
        /// The item's panel must already have its final height, because the running height is
        /// advanced by that height only here. The panel is sized to the current width and placed at
        /// the bottom of the stack.
        /// </summary>
        public void AddItem(ListboxItem item)
        {
            item.ItemPanel.Width = ActualWidth;
            item.ItemPanel.Y = _last_height;
            _last_height += item.ItemPanel.Height;
            m_items.Add(item);
            m_swipePanel.AddComponent(item.ItemPanel);

            update();
        }

        /// <summary>
        /// Keeps the selection on the same item. Removing the selected item clears the selection,
        /// and removing one above it shifts the index down: with 3 selected, removing index 1
        /// leaves 2.
        /// </summary>
        public void RemoveItem(ListboxItem item)
        {
            item.ItemPanel.Remove();

            int index = m_items.IndexOf(item);
            if (index > -1 && index == m_selectedItemIndex) { m_selectedItemIndex = -1; }
            else if (index > -1 && index < m_selectedItemIndex) { m_selectedItemIndex--; }

            m_items.Remove(item);

            m_swipePanel.RemoveComponent(item.ItemPanel);

            update();
        }

        public void Clear()
        {
            // Only panels still among the scroll panel's components are removed, so items already
            // removed elsewhere are skipped.
            var parts = m_swipePanel.GetComponents();

            foreach (ListboxItem item in m_items)
            {
                if (parts.Contains(item.ItemPanel))
                {
                    item.ItemPanel.Remove();
                }
            }

            // Resetting the running height makes the next AddItem start again at the top.
            m_selectedItemIndex = -1;
            _last_height = 0;
            m_items.Clear();

            update();

            GC.Collect();
            // Restores the selector to the front of the scroll panel's part order once the items
            // are cleared.
            if (m_swipePanel.GetParts().Contains(m_selector))
            {
                m_swipePanel.MovePartToFront(m_selector);
            }
        }

        /// <summary>
        /// Syncs the cached count and makes the scrollable area exactly as tall as the stacked
        /// items; runs after every add, remove and clear.
        /// </summary>
        private void update()
        {
            m_count = m_items.Count;
            m_swipePanel.setAreaHeight(_last_height);
        }

        /// <summary>
        /// Returns null when nothing is selected or the stored index is out of range.
        /// </summary>
        public ListboxItem GetSelectedItem()
        {
            if (m_selectedItemIndex > -1 && m_selectedItemIndex < m_items.Count)
            {
                return m_items[m_selectedItemIndex];
            }

            return null;
        }

        /// <summary>
        /// The selector is placed over the selected item's panel again each frame, so it follows
        /// that panel's moves and resizes; it is hidden when the index is invalid.
        /// </summary>
        public override void Render(IGraphicsDevice canvas, Parent parent)
        {
            #region SelectedPanel visibility
            if (m_selectedItemIndex > -1 && m_selectedItemIndex < m_items.Count)
            {
                Panel ent = m_items[m_selectedItemIndex].ItemPanel;

                m_selector.Visible = true;
                m_selector.Y = ent.Y;
                m_selector.Height = ent.Height;
            }
            else
            {
                m_selector.Visible = false;
            }
            #endregion

            base.Render(canvas, parent);
        }

        /// <summary>
        /// After a resize the items and the selector take the listbox's actual width; their heights
        /// are left unchanged.
        /// </summary>
        protected override void OnResized()
        {
            base.OnResized();

            var w = ActualWidth;
            // Update widths of items
            foreach (ListboxItem item in m_items)
            {
                item.ItemPanel.Width = w;
            }
            m_selector.Width = w;
        }

        #region Property registration

        static Listbox()
        {
        }

        #region generated event handlers

        /// <summary>
        /// Casts the boxed value to Color, so the caller must pass a Color.
        /// </summary>
        private static void BaseObject_Set_BgColor(BaseObject obj, object value)
        {
            ((Listbox)obj).SetBackgroundColor((SharpDepend.Datatypes.Color)value);
        }

        private static object BaseObject_Get_BgColor(BaseObject obj)
        {
            return ((Listbox)obj).getBackgroundColor();
        }

        private static void BaseObject_Set_Texture(BaseObject obj, object value)
        {
            ((Listbox)obj).setTexture(ref value);
        }

        private static object BaseObject_Get_Texture(BaseObject obj)
        {
            return ((Listbox)obj).getTexture();
        }

        #endregion
        #endregion
    }
}
