/*
 * Builds a single-section TableView list with an optional icon-and-title header row. Each row is a
 * ViewCell looked up by a caller-supplied command object, and a tapped row is highlighted and its
 * callback queued to the main thread. SelectedItem is the only place highlighting changes, and
 * Clear and Remove reset the selection when its row goes.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using System;
using System.Collections;

namespace RaltaTo.Classes.Primitives
{
    public class ListBox : Grid, IListBox, IEnumerable
    {
        TableView mList;
        TableSection section;
        /// <summary>
        /// Maps each command object to its row. Keys must be unique and non-null because
        /// Dictionary.Add throws on both.
        /// </summary>
        Dictionary<object, Cell> mCommands;
        public int Count { get { return mCommands.Count; } }
        public object LastTapped { get; private set; }

        public ListBox(string title) :
            this(null, title)
        { 
        }

        public ListBox(ImageSource icon, string title)
        {
            mCommands = new Dictionary<object, Cell>();
            var root = new TableRoot();
            mList = new TableView(root);
            Children.Add(mList);

            if (icon != null || title != null)
            {
                // With a header, the fixed header row is row 0 and the table fills the remaining
                // star row. Without one, the table fills the whole grid.
                RowDefinitions.Add(new RowDefinition { Height = XExt.XSize(60) });
                RowDefinitions.Add(new RowDefinition());
                StackLayout header = new StackLayout();
                header.Orientation = StackOrientation.Horizontal;

                if (icon != null)
                {
                    Image image = new Image();
                    image.Source = icon;
                    header.Children.Add(image);
                }
                if (title != null)
                {
                    ZLabel text = new ZLabel();
                    text.FontSize = XExt.XSize(40.0);
                    text.Text = title;
                    text.TextColor = GlobalColors.HeaderColor;
                    header.Children.Add(text);
                }
                Grid.SetRow(header, 0);
                Children.Add(header);
                Grid.SetRow(mList, 1);
            }
            section = new TableSection();
            mList.Root.Add(section);
            BackgroundColor = GlobalColors.ZGlobalGridColor;
        }

        public object SelectedItem
        {
            get
            {
                return LastTapped;
            }
            // Unhighlights the previous row, then highlights the new one. A value with no row
            // throws KeyNotFoundException from the dictionary indexer, and null just clears the
            // selection.
            set
            {
                if (LastTapped != null)
                {
                    UnselectCell(mCommands[LastTapped]);
                    LastTapped = null;
                }
                if (value != null)
                {
                    SelectCell(mCommands[value]);
                    LastTapped = value;

                }
            }
        }

        /// <summary>
        /// Assumes every row is a ViewCell, as Add and Insert create. ZButton rows are colored
        /// through ZBackgroundColor, other views through BackgroundColor, and IListboxItem views
        /// are also told they are selected.
        /// </summary>
        static void SelectCell(Cell cell)
        {
            var c = cell as ViewCell;

            if (c.View is ZButton)
            {
                (c.View as ZButton).ZBackgroundColor = GlobalColors.PressedButtonColor;
            }
            else
            {
                c.View.BackgroundColor = GlobalColors.PressedButtonColor;
            }
            if (c.View is IListboxItem)
            {
                (c.View as IListboxItem).OnSelected(true);
            }
        }

        static void UnselectCell(Cell cell)
        {
            var c = cell as ViewCell;
            if (c.View is ZButton)
            {
                (c.View as ZButton).ZBackgroundColor = Color.Transparent;
            }
            else
            {
                c.View.BackgroundColor = Color.Transparent;
            }
            if (c.View is IListboxItem)
            {
                (c.View as IListboxItem).OnSelected(false);
            }
        }

        /// <summary>
        /// Rows are discarded with the section, so the selection is dropped without unhighlighting.
        /// </summary>
        public void Clear()
        {
            LastTapped = null;
            section.Clear();
            mCommands.Clear();
        }

        public void Add(string text, object command, Action<object> tapped)
        {
            ZButton but = new ZButton();
            but.ZBackgroundColor = Color.Black;
            but.Text = text;
            Add(but, command, tapped);
        }

        public void Add(View view, object command, Action<object> tapped)
        {
            ViewCell cell = new ViewCell();
            section.Add(cell);
            mCommands.Add(command, cell);
            CellSetup(view, command, tapped, cell);
        }

        public void Insert(int atIndex, string text, object command, Action<object> tapped)
        {
            ZButton but = new ZButton();
            but.ZBackgroundColor = Color.Black;
            but.Text = text;
            Insert(atIndex, but, command, tapped);
        }

        /// <summary>
        /// atIndex is the row position within the single section.
        /// </summary>
        public void Insert(int atIndex, View view, object command, Action<object> tapped)
        {
            ViewCell cell = new ViewCell();
            section.Insert(atIndex, cell);
            mCommands.Add(command, cell);
            CellSetup(view, command, tapped, cell);
        }

        void CellSetup(View view, object command, Action<object> tapped, ViewCell cell)
        {
            cell.View = view;
            // The tap selects the row first and then queues the callback, so the callback runs
            // after the tap handler returns and sees the new SelectedItem.
            cell.Tapped += delegate(object sender, EventArgs e)
            {
                this.SelectedItem = command;
                if (tapped != null)
                {
                    Device.BeginInvokeOnMainThread(() => { tapped(command); });
                }
            };
        }

        public bool Contains(object command)
        {
            return mCommands.ContainsKey(command);
        }

        /// <summary>
        /// Unknown commands are ignored. Removing the selected row also clears LastTapped so
        /// SelectedItem no longer points to it.
        /// </summary>
        public void Remove(object command)
        {
            if (mCommands.ContainsKey(command))
            {
                Cell cell = mCommands[command];
                section.Remove(cell);
                mCommands.Remove(command);
                if (object.Equals(LastTapped, command))
                {
                    LastTapped = null;
                }
            }
        }

        /// <summary>
        /// Yields the command keys in dictionary order, which is not guaranteed to match the row
        /// order left by Insert.
        /// </summary>
        public IEnumerator<object> GetEnumerator()
        {
            return mCommands.Keys.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return mCommands.Keys.GetEnumerator();
        }


    }
}
