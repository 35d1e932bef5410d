/*
 * Pairs a display panel with an arbitrary value object for a list entry. The text constructors
 * build an auto-sizing Label 1000 units wide and use it as the panel, optionally attaching a tag
 * or taking its height from a text size. Childs and ChildsExpanded only hold data; nothing here
 * reads them.
 */
using System;
using SharpDepend;
using ValraVo.Graphics.GUI;

namespace ValraVo.Graphics.Components
{
    [Obsolete("Use Listbox2Item instead")]
    public class ListboxItem
    {
        [Obsolete]
        public bool ChildsExpanded { get; set; }
        [Obsolete]
        public readonly System.Collections.Generic.List<ListboxItem> Childs = new System.Collections.Generic.List<ListboxItem>();
        /// <summary>
        /// Panel shown for the entry, either passed in or built from text by the constructors.
        /// </summary>
        public Panel ItemPanel;
        /// <summary>
        /// Value carried with the entry, separate from what is displayed.
        /// </summary>
        public object ItemObject;
        BasicGuiManager EngineCore;

        [Obsolete]
        public ListboxItem(BasicGuiManager engineCore)
        {
            EngineCore = engineCore;
        }

        [Obsolete]
        public ListboxItem(BasicGuiManager engineCore, Panel panel, object value)
            : this(engineCore)
        {
            ItemPanel = panel;
            ItemObject = value;
        }

        [Obsolete]
        public ListboxItem(BasicGuiManager engineCore, string text, object value)
            : this(engineCore)
        {
            Label label = new Label(EngineCore, true);
            label.Width = 1000;
            label.Height = 35;
            label.AutoSize = true;

            label.SetText(text);
            ItemPanel = label;
            ItemObject = value;
        }

        /// <summary>
        /// Same as the text constructor, but also stores the tag on the created label.
        /// </summary>
        [Obsolete]
        public ListboxItem(BasicGuiManager engineCore, string text, object tag, object value)
            : this(engineCore)
        {
            Label label = new Label(EngineCore, true);
            label.Width = 1000;
            label.Height = 35;
            label.AutoSize = true;

            label.SetText(text);
            label.Tag = tag;

            ItemPanel = label;
            ItemObject = value;
        }

        /// <summary>
        /// The row height equals the text size, e.g. textSize 24 gives a 24-unit-high label instead
        /// of the default 35.
        /// </summary>
        [Obsolete]
        public ListboxItem(BasicGuiManager engineCore, string text, object value, int textSize)
            : this(engineCore)
        {
            Label label = new Label(EngineCore, true);
            label.Width = 1000;
            label.TextSize = textSize;
            label.AutoSize = true;
            label.Height = (double)textSize;

            label.SetText(text);
            ItemPanel = label;
            ItemObject = value;
        }
    }
}
