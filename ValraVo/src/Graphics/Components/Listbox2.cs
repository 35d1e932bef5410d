/*
 * Top-level tree list that puts its items inside a vertically scrolling panel and scrolls it by
 * vertical drags. Items added to the list go into the scroll panel rather than into the list
 * itself, while the list stays the root of their parent chain. When a root-level child expands or
 * collapses, the shared layout code in Listbox2Item calls HeightHasChangedByChildExpanded here,
 * which resizes the scroll area. A static constructor registers the texture property for this type
 * with the entity property system.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SharpDepend;
using SharpDepend.Datatypes;
using ValraVo.Graphics.GUI;
using ValraVo.Graphics.EntityProperties;

namespace ValraVo.Graphics.Components
{
    /// <summary>
    /// Root of an item tree: it is never added to another item, so its m_parent stays null and
    /// GetRoot on any descendant ends here.
    /// </summary>
    public sealed class Listbox2 : Listbox2Item
    {
        /// <summary>
        /// Scroll panel that holds every root-level item; it fills this control at 100% width and
        /// height.
        /// </summary>
        private ScrollPanel m_view;
        /// <summary>
        /// True until the first move after construction or after a mouse-up, which records the drag
        /// start.
        /// </summary>
        private bool m_mouse_up;
        private double m_mouse_x;
        private double m_mouse_y;
        /// <summary>
        /// Set once a drag passes the 5-unit threshold; only then does movement scroll the view.
        /// </summary>
        private bool m_move;
        private double m_mouse_start_y;

        public Listbox2(BasicGuiManager engineCore)
            : base(engineCore)
        {
            m_view = new ScrollPanel(engineCore, true);
            m_mouse_up = true;
            m_mouse_x = 0;
            m_mouse_y = 0;
            m_move = false;

            m_view.DimensionInProcent = true;
            m_view.Width = 100;
            m_view.Height = 100;
            m_view.setLockedWidth(true);
            // Initial scroll area height, used until a child's expand or collapse recomputes it in
            // HeightHasChangedByChildExpanded.
            m_view.setAreaHeight(10000);
            m_view.setBackgroundColor(Color.Transparent);
            AddPart(m_view);
            SetBackgroundColor(Color.White);
            SetExpandedColor(Color.Transparent);
            SetText("");
        }

        /// <summary>
        /// Called by ChangePositionFromListbox2Item when a direct child changes height. It sizes
        /// the scroll area to this list's own row height plus the current height of every
        /// root-level item, e.g. 64 + 64 + 320 = 448.
        /// </summary>
        protected override void HeightHasChangedByChildExpanded()
        {
            double totHeight = ItemHeight;
            foreach (Listbox2Item cItem in m_items)
            {
                totHeight += cItem.Height;
            }
            m_view.setAreaHeight(totHeight);
        }

        public override void Render(IGraphicsDevice canvas, Parent parent)
        {
            base.Render(canvas, parent);
        }

        /// <summary>
        /// Drag scrolling: the first move after a mouse-up records the start position, and later
        /// moves scroll the view once the pointer has left a 5-unit band around that start.
        /// </summary>
        public override void OnMouseMove(double x, double y, int id)
        {
            if (m_mouse_up)
            {
                m_mouse_up = false;
                m_mouse_x = x;
                m_mouse_y = y;

                m_mouse_start_y = y;
            }

            // Only the vertical distance from the drag start counts, so small jitter during a tap
            // does not scroll.
            if (Math.Abs(y - m_mouse_start_y) > 5)
            {
                m_move = true;
            }

            if (m_move)
            {
                // Scrolls by the move since the last event, inverted and scaled by 0.005, so a
                // 20-unit downward move gives AddRelatedPosition(0, -0.1).
                m_view.AddRelatedPosition(0, -(y - m_mouse_y) * 0.01 * 0.5);
            }

            m_mouse_x = x;
            m_mouse_y = y;

            
            base.OnMouseMove(x, y, id);
        }

        public override void OnMouseUp(double x, double y, int id)
        {
            // Reset so the next move starts a new drag and scrolling stops until the threshold is
            // crossed again.
            m_mouse_up = true;
            m_move = false;
            base.OnMouseUp(x, y, id);
        }

        /// <summary>
        /// Keeps this control's own size, because base.Expand sets Height to the stacked children;
        /// here the content height belongs to the scroll area instead.
        /// </summary>
        public override void Expand()
        {
            double h = Height;
            base.Expand();
            Height = h;
        }

        /// <summary>
        /// Keeps the size for the same reason as Expand, since base.Collapse shrinks Height to
        /// RootHeight.
        /// </summary>
        public override void Collapse()
        {
            double h = Height;
            base.Collapse();
            Height = h;
        }

        /// <summary>
        /// Same duplicate and existing-parent checks as the base version, but the item is placed in
        /// the scroll panel, and there is no collapse/re-expand step and no selected-color
        /// propagation.
        /// </summary>
        public override void AddItem(Listbox2Item item)
        {
            if (this.m_items.Contains(item))
                throw new Exception("This already exist in this item.");
            if (item.m_parent != null)
                throw new Exception("Specific item already has a parent.");
            item.m_parent = this;
            item.m_rootParent = GetRoot();
            this.m_items.Add(item);
            m_view.AddPart(item);
        }

        public override void RemoveItem(Listbox2Item item)
        {
            if (!this.m_items.Contains(item))
                throw new Exception("Specific item do not exist in this item.");
            item.m_parent = null;
            this.m_items.Remove(item);
            m_view.RemovePart(item);
        }

        /// <summary>
        /// Finds a direct child by its constructor text and expands every ancestor of it so the
        /// item becomes visible; if no child matches, nothing happens.
        /// </summary>
        public void SelectIndex(string byText)
        {
           Listbox2Item item = Search(byText);
           if (item != null)
           {
               Listbox2Item parent = item.m_parent;
               while (parent != null)
               {
                   parent.Expand();
                   parent = parent.m_parent;
               }
           }
        }

         /// <summary>
         /// Handlers cast to Panel, so the texture property on this type calls Panel's texture
         /// methods rather than the header-texture SetTexture/GetTexture declared in Listbox2Item.
         /// </summary>
         static Listbox2()
         {
             DefinedProperties.AddProperty(typeof(Listbox2), Panel.PropertyTexture,
                 new EventOnPropertySet(Listbox2Item_Set_Texture),
                 new EventOnPropertyGet(Listbox2Item_Get_Texture),
                 new EventOnPropertyToString(EntityFile.ToString),
                 new EventOnPropertyParse(EntityFile.Parse));
        }

        private static void Listbox2Item_Set_Texture(BaseObject obj, object value)
        {
            ((Panel)obj).SetTexture((string)value);
        }

        private static object Listbox2Item_Get_Texture(BaseObject obj)
        {
            return ((Panel)obj).GetTexture();
        }
    }
}
