/*
 * Provides two pickers. ZAdvancePicker is a button that opens a window holding a list box. Its
 * ZPickerItems keeps the raw items, mirrors each add, insert and remove into that list box, and,
 * once a display view type is set, wraps each new item in a view of that type and maps items to
 * views and back. Tapping a row sets SelectedItem, which updates the button text and raises
 * SelectedIndexChanged, then closes the window. ZPicker wraps ZWP8Picker on WinPhone and a
 * Xamarin.Forms Picker elsewhere, branching on Device.OS in each member and forwarding selection
 * events with itself as sender.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using ValraVo.WindowsManager;
using System.Runtime.CompilerServices;
using System.Collections.ObjectModel;
using ValraVo;
using RaltaTo.Windows;
using System.Collections;

namespace RaltaTo.Classes.Primitives
{
    public class ZAdvancePicker : ContentView
    {
        /// <summary>
        /// The window's content: a list box whose type is chosen by platform, plus the item
        /// collection it refreshes each time it is shown.
        /// </summary>
        class ZPickerContent : ContentView, IWindowContent
        {
            IWindowBase mWindow;

            /// <summary>
            /// Internal so ZPickerItems and ZAdvancePicker can drive the list directly.
            /// </summary>
            internal IListBox mListbox;

            public string Title
            {
                get
                {
                    if (mWindow != null)
                    {
                        return mWindow.Title;
                    }
                    return string.Empty;
                }

                // Requires Initialize to have run first, since mWindow is null until then; the
                // getter instead returns an empty string.
                set
                {
                    mWindow.Title = value;
                }
            }

            internal ZPickerItems Items { get; set; }

            public ZPickerContent()
            {
                if (Device.OS == TargetPlatform.Android)
                {
                    // Android gets ListBox and other platforms get SimpleListBox; both are cast to
                    // View below, so both must derive from View.
                    mListbox = new ListBox((string)null);
                }
                else
                {
                    mListbox = new SimpleListBox(null);
                }
                Content = (View)mListbox;
            }

            public void Initialize(IValraVoApplication application, IWindowBase window)
            {
                mWindow = window;
            }

            /// <summary>
            /// Items must be assigned before the window is shown; ZAdvancePicker's constructor does
            /// this.
            /// </summary>
            public void OnShown(object parameter)
            {
                Items.UpdateCustomItems();
            }
        }

        BaseWindow<ZPickerContent> mWindow;
        ZButton mButton;

        public string Title
        {
            get { return mWindow.WindowContent.Title; }
            set { mWindow.WindowContent.Title = value; }
        }

        public ZAdvancePicker(IValraVoApplication application)
        {
            // mWindow must exist before Items is created and filled, because every ZPickerItems
            // add, insert, remove and clear reaches the list box through it.
            mWindow = new BaseWindow<ZPickerContent>(application);
            mButton = new ZButton();
            mButton.Clicked += MButton_Clicked;
            Content = mButton;

            Items = new ZPickerItems(this);
            mWindow.WindowContent.Items = Items;
        }

        private void MButton_Clicked(object sender, EventArgs e)
        {
            // The window is shown before OnShown is called on ParentWindow's content, which, for a
            // ZPickerContent, refreshes the custom item layouts.
            mWindow.Show(null);
            mWindow.ParentWindow.WindowContent.OnShown(null);
        }

        public ZPickerItems Items { get; private set; }

        public class ZPickerItems : IList<object>
        {
            ZAdvancePicker mPicker;
            /// <summary>
            /// Null until SetItemDisplayView is called; while null, items are listed by their
            /// ToString text.
            /// </summary>
            Type mItemDisplayViewType;

            List<object> mList = new List<object>();
            /// <summary>
            /// Both maps are keyed with Dictionary.Add, so items and their views must be distinct
            /// while a display view type is set.
            /// </summary>
            Dictionary<object, View> mCustomItemMap = new Dictionary<object, View>();
            Dictionary<View, object> mCustomItemMapInv = new Dictionary<View, object>();

            public ZPickerItems(ZAdvancePicker picker)
            {
                mPicker = picker;
            }

            /// <summary>
            /// Applies only to items added or inserted afterwards; earlier items keep their text
            /// rows. T needs a public constructor that accepts the item, or
            /// Activator.CreateInstance throws MissingMethodException.
            /// </summary>
            public void SetItemDisplayView<T>() where T: View
            {
                mItemDisplayViewType = typeof(T);
            }

            public object this[int index]
            {
                get
                {
                    return mList[index];
                }

                set
                {
                    mList[index] = value;
                }
            }

            public int Count
            {
                get
                {
                    return mList.Count;
                }
            }

            public bool IsReadOnly
            {
                get
                {
                    return false;
                }
            }

            /// <summary>
            /// For a custom row, the list box returns the view here; GetCustomItemIfAvailable
            /// passes it through unchanged, and the SelectedItem getter maps it back to the raw
            /// item.
            /// </summary>
            private void Tapped(object item)
            {
                mPicker.SelectedItem = item;
                mPicker.mWindow.Close();
            }

            public void Add(object item)
            {
                // Sampled before adding, so the first item added to a picker with nothing selected
                // becomes selected. For example, Add("a") on an empty picker selects "a" and
                // raises SelectedIndexChanged.
                bool initSel = mPicker.SelectedIndex == -1;
                mList.Add(item);
                // From here on, item is the custom view when one is created; mList keeps the raw
                // item.
                item = CreateCustomItemIfAvailable(item); 
                if (item is View)
                {
                    mPicker.mWindow.WindowContent.mListbox.Add(item as View, item, Tapped);
                }
                else
                {
                    // Without a display view, the row text is item.ToString(), so a null item
                    // throws here.
                    mPicker.mWindow.WindowContent.mListbox.Add(item.ToString(), item, Tapped);
                }
                if (initSel)
                {
                    // Selects index 0 rather than the new item, so adding to a non-empty list with
                    // no selection selects the first item.
                    mPicker.SelectedIndex = 0;
                }
            }

            private object CreateCustomItemIfAvailable(object item)
            {
                if (mItemDisplayViewType != null)
                {
                    // The view is constructed with the raw item as its single constructor
                    // argument.
                    View view = (View)Activator.CreateInstance(mItemDisplayViewType, item);
                    mCustomItemMap.Add(item, view);
                    mCustomItemMapInv.Add(view, item);
                    item = view;
                }
                return item;
            }

            /// <summary>
            /// Maps a list box selection back to the caller's item; anything that is not a mapped
            /// view is returned as is.
            /// </summary>
            internal object GetItemFromCustomItem(object customItem)
            {
                if (customItem is View && mCustomItemMapInv.ContainsKey(customItem as View))
                {
                    return mCustomItemMapInv[customItem as View];
                }
                return customItem;
            }

            /// <summary>
            /// Maps a raw item to its display view when one exists, and otherwise returns it
            /// unchanged, null included.
            /// </summary>
            internal object GetCustomItemIfAvailable(object item)
            {
                if (item != null && mCustomItemMap.ContainsKey(item))
                {
                    return mCustomItemMap[item];
                }
                return item;
            }

            public void Clear()
            {
                mList.Clear();
                mPicker.mWindow.WindowContent.mListbox.Clear();
                mCustomItemMap.Clear();
                mCustomItemMapInv.Clear();
                
            }

            public bool Contains(object item)
            {
                return mList.Contains(item);
            }

            public void CopyTo(object[] array, int arrayIndex)
            {
                mList.CopyTo(array, arrayIndex);
            }

            public IEnumerator<object> GetEnumerator()
            {
                return (IEnumerator<object>)mList.GetEnumerator();
            }

            public int IndexOf(object item)
            {
                return mList.IndexOf(item);
            }

            public void Insert(int index, object item)
            {
                bool initSel = mPicker.SelectedIndex == -1;
                mList.Insert(index, item);
                item = CreateCustomItemIfAvailable(item);
                if (item is View)
                {
                    // The list box gets the same index as mList, so list positions line up.
                    mPicker.mWindow.WindowContent.mListbox.Insert(index, item as View, item, Tapped);
                }
                else
                {
                    mPicker.mWindow.WindowContent.mListbox.Insert(index, item.ToString(), item, Tapped);
                }
                if (initSel)
                {
                    // Unlike Add, this automatic selection of index 0 is made with
                    // SelectedIndexChanged suppressed.
                    mPicker.mNoEventFlag = true;
                    mPicker.SelectedIndex = 0;
                    mPicker.mNoEventFlag = false;
                }
            }

            public bool Remove(object item)
            {
                // Looks up the item's view first, because the list box holds the view rather than
                // the raw item for custom rows.
                object viewForRemove = GetCustomItemIfAvailable(item);
                if (viewForRemove is View && mCustomItemMapInv.ContainsKey(viewForRemove as View))
                {
                    mPicker.mWindow.WindowContent.mListbox.Remove(viewForRemove);
                    mCustomItemMap.Remove(item);
                    mCustomItemMapInv.Remove(viewForRemove as View);
                }
                else
                {
                    mPicker.mWindow.WindowContent.mListbox.Remove(item);
                }
                // Returns whether mList held the item; List.Remove drops the first equal element.
                return mList.Remove(item);
            }

            public void RemoveAt(int index)
            {
                object item = mList[index];
                Remove(item);
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return mList.GetEnumerator();
            }

            /// <summary>
            /// Each mapped view that implements IListboxItem is asked to redo its layout; views
            /// without that interface are skipped.
            /// </summary>
            internal void UpdateCustomItems()
            {
                foreach (object item in mList)
                {
                    if (mCustomItemMap.ContainsKey(item))
                    {
                        View v = mCustomItemMap[item];
                        if (v is IListboxItem)
                        {
                            ((IListboxItem)v).UpdateLayout();
                        }
                    }
                }
            }
        }

        public int SelectedIndex
        {
            get
            {
                // No list box selection is reported as -1.
                if (mWindow.WindowContent.mListbox.SelectedItem == null)
                {
                    return -1;
                }
                // The list box may hold a custom view, so it is mapped back to the raw item before
                // the index lookup.
                return Items.IndexOf(Items.GetItemFromCustomItem(mWindow.WindowContent.mListbox.SelectedItem));
            }
            set
            {
                // -1 clears the selection and the button text and returns without raising
                // SelectedIndexChanged.
                if (value == -1)
                {
                    mWindow.WindowContent.mListbox.SelectedItem = null;
                    mButton.Text = string.Empty;
                    return;
                }
                // Indexes outside Items throw ArgumentOutOfRangeException from the list.
                object item = Items[value];
                item = Items.GetCustomItemIfAvailable(item);
                mWindow.WindowContent.mListbox.SelectedItem = item;
                mButton.Text = item.ToString();
                RaiseSelectedIndexChanged();
            }
        }

        public object SelectedItem
        {
            get
            {
                object item = mWindow.WindowContent.mListbox.SelectedItem;
                return Items.GetItemFromCustomItem(item);
            }

            // Raises SelectedIndexChanged on every assignment, even when the value is unchanged;
            // null clears the button text.
            set
            {
                object item = Items.GetCustomItemIfAvailable(value);
                mWindow.WindowContent.mListbox.SelectedItem = item;
                if (item == null)
                {
                    mButton.Text = string.Empty;
                }
                else
                {
                    // Reading SelectedItem back maps a custom view to the raw item, so the button
                    // shows the raw item's text.
                    mButton.Text = SelectedItem.ToString();
                }
                RaiseSelectedIndexChanged();
            }
        }

        /// <summary>
        /// Set only around Insert's automatic first selection, to keep that selection from raising
        /// the event.
        /// </summary>
        bool mNoEventFlag;
        private void RaiseSelectedIndexChanged()
        {
            if (!mNoEventFlag)
            {
                var ea = SelectedIndexChanged;
                if (ea != null)
                {
                    ea(this, EventArgs.Empty);
                }
            }
        }

        public event EventHandler SelectedIndexChanged;
    }

    public class ZPicker : Grid
    {
        /// <summary>
        /// Only one inner picker is created: mPicker1 on WinPhone and mPicker2 elsewhere, and every
        /// member below uses the same Device.OS test to pick the non-null one.
        /// </summary>
        public ZPicker()
        {
            if (Device.OS == TargetPlatform.WinPhone)
            {
                mPicker1 = new ZWP8Picker(this);
                mPicker1.SelectedIndexChanged += PickerSelectedIndexChanged;
                Children.Add(mPicker1);
            }
            else
            {
                mPicker2 = new Picker();
                mPicker2.SelectedIndexChanged += PickerSelectedIndexChanged;
                Children.Add(mPicker2);
            }
            // This comes after the inner picker exists, because OnPropertyChanged passes
            // BackgroundColor to it.
            BackgroundColor = GlobalColors.ZGlobalGridColor;
        }

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            // Keeps the inner picker's background in step with this grid's background.
            if(propertyName == BackgroundColorProperty.PropertyName)
            {
                if (Device.OS == TargetPlatform.WinPhone)
                {
                    mPicker1.BackgroundColor = BackgroundColor;
                }
                else
                {
                    mPicker2.BackgroundColor = BackgroundColor;
                }
            }
        }

        private ZWP8Picker mPicker1;
        private Picker mPicker2;

        /// <summary>
        /// Re-raises the event with this ZPicker as sender, whichever inner picker fired it.
        /// </summary>
        private void PickerSelectedIndexChanged(object sender, EventArgs e)
        {
            if (SelectedIndexChanged != null)
            {
                SelectedIndexChanged(this, e);
            }
        }

        public IList<string> Items
        {
            get
            {
                if (Device.OS == TargetPlatform.WinPhone)
                {
                    return mPicker1.Items;
                }
                else
                {
                    return mPicker2.Items;
                }
            }
        }

        public int SelectedIndex
        {
            get
            {
                if (Device.OS == TargetPlatform.WinPhone)
                {
                    return mPicker1.SelectedIndex;
                }
                return mPicker2.SelectedIndex;
            }

            set
            {
                if (Device.OS == TargetPlatform.WinPhone)
                {
                    // Assigning only on a change means setting the current index again raises no
                    // event; ZWP8Picker would otherwise raise on every set.
                    if (mPicker1.SelectedIndex != value)
                    {
                        mPicker1.SelectedIndex = value;
                    }
                }
                else
                {
                    if (mPicker2.SelectedIndex != value)
                    {
                        mPicker2.SelectedIndex = value;
                    }
                }
            }
        }

        public string Title
        {
            get
            {
                if (Device.OS == TargetPlatform.WinPhone)
                {
                    return mPicker1.Title;
                }
                else if (Device.OS == TargetPlatform.Windows)
                {
                    return string.Empty;
                }
                else
                {
                    return mPicker2.Title;
                }
            }

            set
            {
                if (Device.OS == TargetPlatform.WinPhone)
                {
                    if (mPicker1.Title != value)
                    {
                        mPicker1.Title = value;
                    }
                }
                else if (Device.OS == TargetPlatform.Windows)
                {

                }
                else
                {
                    if (mPicker2.Title != value)
                    {
                        mPicker2.Title = value;
                    }
                }
            }
        }

        public event EventHandler SelectedIndexChanged;
    }

    /// <summary>
    /// A bindable-property view that stands in for the picker on WinPhone and holds its string
    /// items, selected index and title.
    /// </summary>
    public class ZWP8Picker : View
    {
        ZPicker mReal;
        public ZWP8Picker(ZPicker real)
        {
            mReal = real;
            BackgroundColor = GlobalColors.ZGlobalGridColor3;
            var items = new ObservableCollection<string>();
            Items = items;
        }

        public ObservableCollection<string> Items { get; private set; }

        /// <summary>
        /// Defaults to -1, meaning no selection.
        /// </summary>
        public static readonly BindableProperty SelectedIndexProperty =
            BindableProperty.Create<ZWP8Picker, int>(p => p.SelectedIndex, -1, BindingMode.OneWay);

        public int SelectedIndex
        {
            get
            {
                return (int)GetValue(SelectedIndexProperty);
            }
            // Raises SelectedIndexChanged on every set, changed or not, with the owning ZPicker as
            // sender.
            set
            {
                SetValue(SelectedIndexProperty, value);
                if (SelectedIndexChanged != null)
                {
                    SelectedIndexChanged(mReal, EventArgs.Empty);
                }
            }
        }

        public static readonly BindableProperty TitleProperty =
            BindableProperty.Create<ZWP8Picker, string>(p => p.Title, string.Empty, BindingMode.OneWay);

        public string Title
        {
            get
            {
                return (string)GetValue(TitleProperty);
            }
            set
            {
                SetValue(TitleProperty, value);
            }
        }

        public event EventHandler SelectedIndexChanged;
    }
}
