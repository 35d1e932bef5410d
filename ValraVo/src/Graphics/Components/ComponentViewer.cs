/*
 * A list box that shows a BaseObject and all of its nested components as a flat, dash-indented
 * list, with one item per object in depth-first order. Setting CurrentBaseComponent rebuilds the
 * list at once, and UpdateBaseComponent can be called again to refresh the list after the tree
 * changes.
 */
using System;
using System.Linq;
using System.Text;
using ValraVo.Graphics.GUI;
using ValraVo.Touch.Events;

namespace ValraVo.Graphics.Components
{
    public class ComponentViewer : Listbox
    {
        BaseObject _currentBaseComponent;
        public BaseObject CurrentBaseComponent
        {
            get { return _currentBaseComponent; }
            set
            {
                _currentBaseComponent = value;
                UpdateBaseComponent();
            }
        }

        public ComponentViewer(BasicGuiManager engineCore) : this(engineCore, false) { }

        public ComponentViewer(BasicGuiManager engineCore, bool isPart)
            : base(engineCore, isPart)
        {
        }

        public void UpdateBaseComponent()
        {
            // The selection is kept by position, not by object, so after the tree changes the same
            // index may point at a different item.
            int index = GetSelectedIndex();
            Clear();
            updateThisBaseComponent(CurrentBaseComponent, 0);
            SelectIndex(index);
        }

        /// <summary>
        /// Parents come before their children, and each level adds one dash. Example: a root with
        /// one child that has one child gives "-Root", "--Child" and "---Grandchild", using each
        /// object's ToString.
        /// </summary>
        private void updateThisBaseComponent(BaseObject component, int deph)
        {
            deph++;
            AddItem(new ListboxItem(EngineCore, getDephString(deph) + component.ToString(), component));
            var c = component.GetComponents();
            for (int i = 0; i < c.Count; i++)
            {
                var li = c[i];
                updateThisBaseComponent(li, deph);
            }
        }

        private string getDephString(int deph)
        {
            if (deph == 0)
                return String.Empty;
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < deph; i++)
            {
                sb.Append("-");
            }
            return sb.ToString();
        }
    }
}
