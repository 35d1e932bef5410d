/*
 * A titled, vertically scrolling list where each entry is wrapped in a ContentView row and keyed
 * by its command object in mItemMap. Add and Insert create the row, register it under the command
 * and attach a tap handler. A tap goes through SelectedItem, which recolors the previous and new
 * rows and notifies any item that implements IListboxItem, and then calls the caller's callback.
 * LastTapped holds the current selection and is reset by Clear and by removing the selected
 * command.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Xamarin.Forms;

namespace RaltaTo.Classes.Primitives
{
    public class SimpleListBox : ScrollView, IListBox
    {
        ZLabel label;
        StackLayout stack;
        object LastTapped;

        /// <summary>
        /// Maps each command to its row wrapper; Dictionary.Add throws on a null or already present
        /// command, so each command can appear only once.
        /// </summary>
        Dictionary<object, View> mItemMap = new Dictionary<object, View>();

        public SimpleListBox(string title)
        {
            // Row 0 holds the title, with its height taken from XExt.XSize(60); row 1 takes the
            // remaining space for the item stack.
            var g = new Grid();
            g.RowDefinitions.Add(new RowDefinition() { Height = XExt.XSize(60) });
            g.RowDefinitions.Add(new RowDefinition());


            Content = g;

            label = new ZLabel();
            label.Text = title;
            g.Children.Add(label);

            stack = new StackLayout();
            Grid.SetRow(stack, 1);
            g.Children.Add(stack);


            Orientation = ScrollOrientation.Vertical;
            stack.Orientation = StackOrientation.Vertical;
        }

        public string Title
        {
            get
            {
                return label.Text;
            }
            set
            {
                label.Text = value;
            }
        }

        public object SelectedItem
        {
            get
            {
                return LastTapped;
            }
            set
            {
                // Any previous selection is cleared first, so assigning null simply deselects, and
                // assigning an unknown object leaves nothing selected after logging a warning.
                var lt = LastTapped;
                if (lt != null) // unselect last tapped item
                {
                    UnselectCell(mItemMap[lt]);
                    if (lt is IListboxItem)
                        (lt as IListboxItem).OnSelected(false);
                    LastTapped = null;
                }
                if (value != null)
                {
                    if (mItemMap.ContainsKey(value))
                    {
                        SelectCell(mItemMap[value]);
                        LastTapped = value;
                        if (value is IListboxItem)
                            (value as IListboxItem).OnSelected(true);
                    }
                    else
                        SharpDepend.Log.Warning(this, "Can not select item, it doesnt exist");
                }
            }
        }

        public int Count
        {
            get
            {
                return mItemMap.Count;
            }
        }

        /// <summary>
        /// Yields the commands, not the views; the order follows the dictionary and is not tied to
        /// row positions in the stack once Insert has been used.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return mItemMap.Keys.GetEnumerator();
        }

        static void SelectCell(View view)
        {
            if (view is ZButton)
                (view as ZButton).ZBackgroundColor = GlobalColors.PressedButtonColor;
            else
                view.BackgroundColor = GlobalColors.PressedButtonColor;
        }

        static void UnselectCell(View view)
        {
            if (view is ZButton)
                (view as ZButton).ZBackgroundColor = Color.Transparent;
            else
                view.BackgroundColor = Color.Transparent;
        }

        /// <summary>
        /// Selection is updated before the callback runs, so tapped already sees SelectedItem
        /// pointing at its command.
        /// </summary>
        void InitTap(object command, Action<object> tapped, ContentView row)
        {
            row.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    SelectedItem = command;
                    tapped(command);
                })
            });
        }

        public void Clear()
        {
            mItemMap.Clear();
            stack.Children.Clear();
            LastTapped = null;
        }

        public void Add(string text, object command, Action<object> tapped)
        {
            ContentView row = new ContentView();
            // The command is registered before the row is shown, so a duplicate command throws
            // without leaving an orphan row in the stack.
            mItemMap.Add(command, row);
            stack.Children.Add(row);
            InitTap(command, tapped, row);

            ZLabel label = new ZLabel() { Text = text };
            row.Content = label;
            label.BindingContext = command;
            label.Text = text;
        }

        public void Add(View view, object command, Action<object> tapped)
        {
            ContentView row = new ContentView();
            mItemMap.Add(command, row);
            row.Content = view;
            stack.Children.Add(row);
            InitTap(command, tapped, row);
        }


        public void Insert(int index, View view, object command, Action<object> tapped)
        {
            ContentView row = new ContentView();
            mItemMap.Add(command, row);
            row.Content = view;
            // index is a position among the stack's existing rows and must lie between 0 and the
            // current row count.
            stack.Children.Insert(index, row);
            InitTap(command, tapped, row);
        }

        public void Insert(int index, string text, object command, Action<object> tapped)
        {
            ContentView row = new ContentView();
            mItemMap.Add(command, row);
            stack.Children.Insert(index, row);
            InitTap(command, tapped, row);

            ZLabel label = new ZLabel() { Text = text };
            row.Content = label;
            label.BindingContext = command;
            label.Text = text;
        }

        public void Remove(object command)
        {
            // Throws KeyNotFoundException for a command that was never added.
            View row = mItemMap[command];
            stack.Children.Remove(row);
            mItemMap.Remove(command);

            // Dropping the selection here keeps a later SelectedItem assignment from looking up
            // the removed key.
            if (object.Equals(LastTapped, command))
                LastTapped = null;
        }
    }

}
