/*
 * Tree-structured list rows: each item is a panel with an expand icon and a header label, and its
 * child items are parts of it, stacked below the header when expanded. Expand and Collapse lay out
 * the children and then pass the change in height up the parent chain, shifting later siblings and
 * growing or shrinking each ancestor until the root is reached. Selection is exclusive across a
 * whole tree: selecting an item unselects every item reachable from the root before highlighting
 * itself. Indentation is taken from each item's depth at expand time and applied during Render. A
 * static constructor registers texture properties with the entity property system.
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
    /// One row of a tree list. It can also serve as a root when it has no parent.
    /// </summary>
    public class Listbox2Item : Panel
    {
        /// <summary>
        /// Child items in display order; layout, index lookup and sibling shifting all follow this
        /// order.
        /// </summary>
        public System.Collections.Generic.List<Listbox2Item> m_items;
        public Listbox2Item m_parent;
        /// <summary>
        /// Root of the tree at the time this item was added.
        /// </summary>
        internal Listbox2Item m_rootParent;

        private bool m_expanded;
        private Label m_header;
        private string m_text;
        private bool m_hasItems;
        /// <summary>
        /// Row height for the header and icon; RootHeight mirrors it and is the collapsed height of
        /// the item.
        /// </summary>
        protected internal double ItemHeight = 64;
        private bool m_mouseDown;
        private Panel m_expand_icon;
        /// <summary>
        /// Indent level set by the parent's Expand, multiplied by RootHeight in Render to offset
        /// the icon and header.
        /// </summary>
        private double m_deepX;

        private RTexture m_texture_expanded;
        private RTexture m_texture_collapsed;

        private bool m_isSelected;
        private Color m_color_original;
        private Color m_color_selected;
        private double m_mouse_y_start;

        private string m_textureExpandedFilename;
        private string m_textureCollapsedFilename;
        private string m_textureFilename;
        /// <summary>
        /// Post-order index stored by SelectIndex(int); -1 means none.
        /// </summary>
        private int m_currentSelectedIndex = -1;


        public double RootHeight { get; set; }
        public object ItemObject { get; set; }

        public Listbox2Item(BasicGuiManager engineCore)
            : base(engineCore)
        {
            this.m_items = new System.Collections.Generic.List<Listbox2Item>();
            this.m_parent = null;
            this.m_expanded = false;
            this.m_text = "";
            this.ItemObject = null;

            m_header = new Label(engineCore, true);
            m_expand_icon = new Panel(engineCore, true);

            m_color_original = Color.Transparent;
            m_color_selected = Color.Blue;

            // Square icon of RootHeight by RootHeight at the left of the row, 64 by 64 by default.
            this.m_expand_icon.Height = this.RootHeight = this.ItemHeight;
            this.m_expand_icon.Width = this.RootHeight;
            this.m_expand_icon.Texture = Factory.TextureCircle;
            this.m_expand_icon.BackgroundColor = Color.White;

            this.m_header.Height = this.RootHeight = this.ItemHeight;
            this.m_header.AutoSize = true;

            // Items start collapsed, so their height is just the header row.
            this.Height = this.RootHeight;

            this.Touchable = true;
            this.BackgroundColor = Color.Transparent;

            this.AddPart(m_expand_icon);
            this.AddPart(m_header);
        }

        /// <summary>
        /// The text is stored in m_text, which Search compares against, and is also shown in the
        /// header.
        /// </summary>
        public Listbox2Item(BasicGuiManager engineCore, string text, object obj)
            : this(engineCore)
        {
            this.m_text = text;
            this.ItemObject = obj;
            this.m_header.SetText(text);
        }

        /// <summary>
        /// Changes the row height for later layout; this item's own Height is not changed here.
        /// </summary>
        public void SetItemHeight(double height)
        {
            this.ItemHeight = height;
            this.m_expand_icon.Height = this.RootHeight = height;
            this.m_header.Height = this.RootHeight = height;
        }

        private void CallOnListbox2ItemShallRender(Listbox2Item currentItem)
        {
            OnListbox2ItemShallRender(currentItem);
        }

        protected virtual void OnListbox2ItemShallRender(Listbox2Item currentItem)
        {
        }

        public override string ToString()
        {
            return "Items: " + this.m_items.Count + ", Text: " + this.m_text;
        }

        public event EventOnSelectedListbox2Item OnSelectedListboxItem;

        /// <summary>
        /// Records a press only when the pointer is over this item and no press is already being
        /// tracked, so OnMouseUp can tell a tap from a drag.
        /// </summary>
        public override bool OnMouseDown(double x, double y, int id)
        {
            if (!m_mouseDown && IsMouseOver(x, y, id))
            {
                m_mouseDown = true;
                m_mouse_y_start = y;
            }
            return base.OnMouseDown(x, y, id);
        }

        /// <summary>
        /// A release within 5 units vertically of the press, still over the item, counts as a tap.
        /// It toggles expansion if the item has children and then selects it. A longer drag only
        /// clears the press state.
        /// </summary>
        public override void OnMouseUp(double x, double y, int id)
        {
            if (m_mouseDown)
            {
                if (Math.Abs(y - m_mouse_y_start) < 5)
                {
                    if (IsMouseOver(x, y, id))
                    {
                        if (m_hasItems)
                        {
                            if (this.IsExpanded())
                            {
                                Collapse();
                            }
                            else
                            {
                                Expand();
                            }
                        }

                        Select();
                    }
                }

                m_mouseDown = false;
            }
            base.OnMouseUp(x, y, id);
        }

        /// <summary>
        /// Walks backwards because RemoveItem removes from m_items; going forwards would skip
        /// entries as indices shift.
        /// </summary>
        public void Clear()
        {
            for (int a = this.m_items.Count - 1; a >= 0; a--)
            {
                this.RemoveItem(this.m_items[a]);
            }
        }

        /// <summary>
        /// Resolves the stored index by walking the tree from this item; returns null when no index
        /// is set or the index is past the last item.
        /// </summary>
        public Listbox2Item GetSelectedItem()
        {
            if (m_currentSelectedIndex == -1)
                return null;
            int currentIndex = 0;
            return GetItem(this, m_currentSelectedIndex, ref currentIndex);
        }

        /// <summary>
        /// Numbers items post-order, so each child is numbered after all of its descendants. For
        /// children A (with grandchildren A1, A2) and B: A1 is 0, A2 is 1, A is 2, B is 3.
        /// currentIndex is shared by reference across the recursion to keep the count.
        /// </summary>
        private Listbox2Item GetItem(Listbox2Item inItem, int index, ref int currentIndex)
        {
            for (int a = 0; a < inItem.m_items.Count; a++)
            {
                Listbox2Item found = GetItem(inItem.m_items[a], index, ref currentIndex);
                if (found != null)
                    return found;
                if (currentIndex == index)
                    return inItem.m_items[a];
                currentIndex++;
            }
            return null;
        }

        /// <summary>
        /// Only stores the index for GetSelectedItem; it does not change highlight state, which
        /// Select manages separately.
        /// </summary>
        public void SelectIndex(int atIndex)
        {
            ProcessSelectIndex();
            m_currentSelectedIndex = atIndex;
        }

        public int GetSelectedIndex()
        {
            return m_currentSelectedIndex;
        }

        private void ProcessSelectIndex()
        {
        }

        /// <summary>
        /// Has no effect if already selected, so the event fires only when the item changes from
        /// unselected to selected. Descendants of the root are unselected before this item is
        /// marked, which leaves exactly one highlighted item below the root.
        /// </summary>
        public void Select()
        {
            ProcessSelectIndex();

            if (m_isSelected == false)
            {
                Listbox2Item root = GetRoot();
                LoopAndSelectAllItem(root);
                m_isSelected = true;
                this.m_header.BackgroundColor = m_color_selected;
                if (this.OnSelectedListboxItem != null)
                    this.OnSelectedListboxItem(this, this);
            }
        }

        public void Unselect()
        {
            if (m_isSelected == true)
            {
                m_isSelected = false;
                this.m_header.BackgroundColor = m_color_original;
            }
        }

        /// <summary>
        /// Recursively unselects every descendant of the given item, but not the item itself.
        /// </summary>
        private void LoopAndSelectAllItem(Listbox2Item item)
        {
            foreach (Listbox2Item cItem in item.m_items)
            {
                cItem.Unselect();
                LoopAndSelectAllItem(cItem);
            }
        }

        /// <summary>
        /// Checks only direct children with an exact, case-sensitive match on the constructor text;
        /// SetText changes the header without affecting this lookup. Returns the first match or
        /// null.
        /// </summary>
        public Listbox2Item Search(string byText)
        {
            for (int a = 0; a < this.m_items.Count; a++)
            {
                Listbox2Item item = this.m_items[a];
                if (item.m_text.Equals(byText))
                    return item;
            }
            return null;
        }

        public void SetText(string text)
        {
         this.m_header.SetText(text);
        }

        /// <summary>
        /// Takes effect on the header now only when unselected; otherwise it is used the next time
        /// Unselect runs. Unlike the selected color, it is not passed to children.
        /// </summary>
        public void SetItemColor(Color color)
        {
            this.m_color_original = color;
            if (!m_isSelected)
                m_header.BackgroundColor = color;
        }

        /// <summary>
        /// Applies recursively so every descendant shares the same highlight color.
        /// </summary>
        public void SetItemColorSelected(Color color)
        {
            this.m_color_selected = color;
            if (m_isSelected)
                m_header.BackgroundColor = color;
            foreach (Listbox2Item itam in m_items)
            {
                itam.SetItemColorSelected(color);
            }
        }

        public Color GetItemColorSelected()
        {
            return this.m_color_selected;
        }

        public void SetExpandedColor(Color color)
        {
            this.m_expand_icon.BackgroundColor = color;
        }

        /// <summary>
        /// Rejects an item that is already a child or already has a parent. An expanded item is
        /// collapsed first and re-expanded afterwards, so the new child is laid out and the
        /// ancestors' heights are recomputed through the usual propagation.
        /// </summary>
        public virtual void AddItem(Listbox2Item item)
        {
            if (this.m_items.Contains(item))
                throw new Exception("This already exist in this item.");
            if (item.m_parent != null)
                throw new Exception("Specific item already has a parent.");
            bool wasExpanded = this.m_expanded;
            if (wasExpanded)
                Collapse();
            item.m_parent = this;
            item.m_rootParent = GetRoot();
            this.m_items.Add(item);
            AddPart(item);

            if (this.m_items.Count > 0 && !this.m_hasItems)
            {
                this.m_hasItems = true;
            }

            // New children inherit this item's selected color, keeping it uniform in the subtree.
            item.SetItemColorSelected(this.m_color_selected);
            if (wasExpanded)
                Expand();
        }

        /// <summary>
        /// Throws if the item is not a direct child. Uses the same collapse/re-expand step as
        /// AddItem so the remaining children close the gap.
        /// </summary>
        public virtual void RemoveItem(Listbox2Item item)
        {
            if (!this.m_items.Contains(item))
                throw new Exception("Specific item do not exist in this item.");
            bool wasExpanded = this.m_expanded;
            if (wasExpanded)
                Collapse();
            item.m_parent = null;
            this.m_items.Remove(item);
            RemovePart(item);
            if (this.m_items.Count == 0 && this.m_hasItems)
            {
                this.m_hasItems = false;
            }
            if (wasExpanded)
                Expand();
        }

        /// <summary>
        /// Number of ancestors: 0 for a root, 1 for its direct children, and so on.
        /// </summary>
        public int GetItemDeep()
        {
            int deep = 0;
            Listbox2Item current = this;
            while (true)
            {
                if (current.m_parent == null)
                    break;
                current = current.m_parent;
                deep++;
            }
            return deep;
        }

        public Listbox2Item GetRoot()
        {
            Listbox2Item root = this;
            while (true)
            {
                if (root.m_parent == null)
                    break;
                root = root.m_parent;
            }
            return root;
        }

        private void SetDisplayDeep(int deep)
        {
            this.m_deepX = deep;
        }

        /// <summary>
        /// The filename is stored before loading, so GetTexture reports it even if loading fails;
        /// failures are logged, not thrown.
        /// </summary>
        public void SetTexture(string textureFilename)
        {
            try
            {
                this.m_textureFilename = textureFilename;
                this.m_header.Texture = EngineCore.FileManager.LoadTexture2(this.m_textureFilename);
            }
            catch (Exception ex)
            {
                Log.Error(this, "Could set texture. " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the literal string "NULL" when no texture filename has been set, so the property
        /// getter always yields a string.
        /// </summary>
        public string GetTexture()
        {
            if (m_textureFilename == null)
                return "NULL";
            return m_textureFilename;
        }

        /// <summary>
        /// Texture objects set here do not update the stored filename, so GetExpandedTexture still
        /// reports the last filename set.
        /// </summary>
        public void SetExpandedTexture(RTexture texture)
        {
            this.m_texture_expanded = texture;
            UpdateExpandedIcon();
        }

        public void SetCollapsedTexture(RTexture texture)
        {
            this.m_texture_collapsed = texture;
            UpdateExpandedIcon();
        }

        /// <summary>
        /// The filename is stored even if loading fails, and the previous texture object is kept in
        /// that case.
        /// </summary>
        public void SetExpandedTexture(string textureFilename)
        {
            m_textureExpandedFilename = textureFilename;
            try
            {
                m_texture_expanded = EngineCore.FileManager.LoadTexture2(m_textureExpandedFilename);
                UpdateExpandedIcon();
            }
            catch (Exception ex)
            {
                Log.Error(this, "Could set texture. " + ex.Message);
            }
        }

        public string GetExpandedTexture()
        {
            if (m_textureExpandedFilename == null)
                return "NULL";
            return m_textureExpandedFilename;
        }

        public void SetCollapsedTexture(string textureFilename)
        {
            m_textureCollapsedFilename = textureFilename;
            try
            {
                m_texture_collapsed = EngineCore.FileManager.LoadTexture2(m_textureCollapsedFilename);
                UpdateExpandedIcon();
            }
            catch (Exception ex)
            {
                Log.Error(this, "Could set texture. " + ex.Message);
            }
        }

        public string GetCollapsedTexture()
        {
            if (m_textureCollapsedFilename == null)
                return "NULL";
            return m_textureCollapsedFilename;
        }

        /// <summary>
        /// Shows the texture for the current state and falls back to Factory.TextureCircle when
        /// that texture is not set.
        /// </summary>
        private void UpdateExpandedIcon()
        {
            if (this.IsExpanded())
            {
                if (this.m_texture_expanded == null)
                {
                    this.m_expand_icon.Texture = Factory.TextureCircle;
                    return;
                }
                this.m_expand_icon.Texture = this.m_texture_expanded;
            }
            else
            {
                if (this.m_texture_collapsed == null)
                {
                    this.m_expand_icon.Texture = Factory.TextureCircle;
                    return;
                }
                this.m_expand_icon.Texture = this.m_texture_collapsed;
            }
        }

        /// <summary>
        /// Stacks children from RootHeight downward using each child's current Height, e.g.
        /// RootHeight 64 with children of height 64 and 192 gives Y 64 and 128 and a total Height
        /// of 320. It then adds the children's height, as computed by GetCurrentHeightState, to the
        /// ancestors and to the siblings that follow.
        /// </summary>
        public virtual void Expand()
        {
            int deep = GetItemDeep() + 1;
            double pos = this.RootHeight;
            for (int a = 0; a < this.m_items.Count; a++)
            {
                this.m_items[a].Y = pos;
                pos += this.m_items[a].Height;
                this.m_items[a].Visible = true;
                // Children record depth + 1 for indentation; depth is read here, so moving an item
                // later leaves its indent unchanged until it is expanded again.
                this.m_items[a].SetDisplayDeep(deep);
            }

            Height = pos;

            // Must be set before UpdateExpandedIcon so the expanded texture is chosen.
            m_expanded = true;
            double addUp = GetCurrentHeightState(this);
            ChangePositionFromListbox2Item(this, addUp);
            UpdateExpandedIcon();
        }

        public virtual bool IsExpanded()
        {
            return this.m_expanded;
        }

        /// <summary>
        /// Hides the children and shrinks to the header row, then subtracts the same recursive
        /// child height from the ancestors and following siblings, so the changes made by Expand
        /// are undone.
        /// </summary>
        public virtual void Collapse()
        {
            this.m_expanded = false;

            foreach (Listbox2Item item in m_items)
            {
                item.Visible = false;
            }

            Height = RootHeight;

            double currentHeight = GetCurrentHeightState(this);
            ChangePositionFromListbox2Item(this, -currentHeight);
            UpdateExpandedIcon();
        }

        /// <summary>
        /// Sums each child's RootHeight plus, recursively, the content of expanded children. With
        /// 64-unit rows, two collapsed children give 128; if the first has three collapsed
        /// children, the result is 3×64 + 64 + 64 = 320.
        /// </summary>
        private double GetCurrentHeightState(Listbox2Item item)
        {
            double state = 0;
            for (int a = 0; a < item.m_items.Count; a++)
            {
                Listbox2Item wbItem = item.m_items[a];

                if (wbItem.IsExpanded())
                {
                    state += GetCurrentHeightState(wbItem);
                }

                state += wbItem.RootHeight;
            }
            return state;
        }

        /// <summary>
        /// Walks up from an item whose height changed. Each ancestor below the root grows by
        /// relatedPosition, and every sibling after the item in the parent's list moves by the same
        /// amount. Recursion stops at the root, which has no parent.
        /// </summary>
        private void ChangePositionFromListbox2Item(Listbox2Item item, double relatedPosition)
        {
            Listbox2Item parentItem = item.m_parent;

            if (parentItem == null)
                return;

            // A direct child of the root notifies the root through its hook instead of changing
            // the root's Height; the base hook does nothing, and Listbox2 uses it to resize its
            // scroll area.
            if (parentItem.m_parent == null)
                parentItem.HeightHasChangedByChildExpanded();
            else
                parentItem.Height += relatedPosition;

            {
                bool found = false;
                for (int a = 0; a < parentItem.m_items.Count; a++)
                {
                    if (item == parentItem.m_items[a])
                    {
                        found = true;
                    }
                    else if (found)
                    {
                        parentItem.m_items[a].Y += relatedPosition;
                    }
                }
            }

            ChangePositionFromListbox2Item(parentItem, relatedPosition);
        }

        /// <summary>
        /// Called on the root after a direct child's height changes.
        /// </summary>
        protected virtual void HeightHasChangedByChildExpanded()
        {
        }

        /// <summary>
        /// Invisible items skip layout and drawing. Expanded items stretch their children to this
        /// item's width. The icon is indented by depth × RootHeight and the header fills the rest,
        /// e.g. depth 2, RootHeight 64 and width 500 put the icon at 128 and the header at 192 with
        /// width 308.
        /// </summary>
        public override void Render(IGraphicsDevice canvas, Parent parent)
        {
            if (this.Visible)
            {
                double w = this.ActualWidth;
                if (m_expanded)
                {
                    for (int a = 0; a < m_items.Count; a++)
                        m_items[a].Width = w;
                }

                double positionX = m_deepX * RootHeight;
                this.m_expand_icon.X = positionX;
                this.m_expand_icon.Height = this.RootHeight;
                this.m_expand_icon.Width = this.RootHeight;

                this.m_header.X = positionX + RootHeight;
                this.m_header.Width = w - positionX - RootHeight;

                base.Render(canvas, parent);
            }
        }

        /// <summary>
        /// Registers the expanded, collapsed and header texture properties for this type, converted
        /// to and from text by EntityFile.ToString and EntityFile.Parse; each setter casts the
        /// value to string.
        /// </summary>
        static Listbox2Item()
        {
            DefinedProperties.AddProperty(typeof(Listbox2Item), "Expanded texture",
                new EventOnPropertySet(Listbox2Item_Set_ExpandedTexture),
                new EventOnPropertyGet(Listbox2Item_Get_ExpandedTexture),
                new EventOnPropertyToString(EntityFile.ToString),
                new EventOnPropertyParse(EntityFile.Parse));

            DefinedProperties.AddProperty(typeof(Listbox2Item), "Collapsed texture",
                 new EventOnPropertySet(Listbox2Item_Set_CollapsedTexture),
                 new EventOnPropertyGet(Listbox2Item_Get_CollapsedTexture),
                 new EventOnPropertyToString(EntityFile.ToString),
                 new EventOnPropertyParse(EntityFile.Parse));

            DefinedProperties.AddProperty(typeof(Listbox2Item), Panel.PropertyTexture,
                 new EventOnPropertySet(Listbox2Item_Set_Texture),
                 new EventOnPropertyGet(Listbox2Item_Get_Texture),
                 new EventOnPropertyToString(EntityFile.ToString),
                 new EventOnPropertyParse(EntityFile.Parse));
        }

        private static void Listbox2Item_Set_ExpandedTexture(BaseObject obj, object value)
        {
            ((Listbox2Item)obj).SetExpandedTexture((string)value);
        }

        private static object Listbox2Item_Get_ExpandedTexture(BaseObject obj)
        {
            return ((Listbox2Item)obj).GetExpandedTexture();
        }

        private static void Listbox2Item_Set_CollapsedTexture(BaseObject obj, object value)
        {
            ((Listbox2Item)obj).SetCollapsedTexture((string)value);
        }

        private static object Listbox2Item_Get_CollapsedTexture(BaseObject obj)
        {
            return ((Listbox2Item)obj).GetCollapsedTexture();
        }

        private static void Listbox2Item_Set_Texture(BaseObject obj, object value)
        {
            ((Listbox2Item)obj).SetTexture((string)value);
        }

        private static object Listbox2Item_Get_Texture(BaseObject obj)
        {
            return ((Listbox2Item)obj).GetTexture();
        }
    }
}
