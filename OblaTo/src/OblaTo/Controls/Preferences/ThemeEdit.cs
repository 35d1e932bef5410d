/*
 * Every Themes value is listed, in enum order, in a list box that is the whole content.
 * OnValueChanged is raised whenever the selection changes, whether the user picks an item or
 * SelectTheme sets one. Theme reads the selection back.
 */
using System;
using System.Windows.Controls;
using ValraVo.Preference;

namespace OblaTo.Controls.Preferences
{
    /// <summary>
    /// Chooses the dock theme from a list. The themes are stored by their number, so new ones go
    /// at the end.
    /// </summary>
    public class ThemeEdit : UserControl, IPreferenceValueEdit
    {
        public enum Themes
        {
            ExpressionDarkTheme,
            ExpressionLightTheme,
            GenericTheme
        }

        private readonly ListBox mList;

        public ThemeEdit()
        {
            mList = new ListBox();
            foreach (Themes theme in Enum.GetValues(typeof(Themes)))
                mList.Items.Add(theme);
            mList.SelectionChanged += (sender, e) =>
            {
                if (OnValueChanged != null)
                    OnValueChanged();
            };
            Content = mList;
        }

        public string EditName { get; set; }

        public event Action OnValueChanged;

        public Themes Theme
        {
            // With nothing selected, as right after construction, the getter reports
            // ExpressionDarkTheme, the first enum value.
            get { return mList.SelectedItem == null ? Themes.ExpressionDarkTheme : (Themes)mList.SelectedItem; }
        }

        public void SelectTheme(Themes theme)
        {
            // Setting the list box selection fires its SelectionChanged, so OnValueChanged also
            // runs here whenever this call changes the selection.
            mList.SelectedItem = theme;
        }

        public TElement GetElement<TElement>() where TElement : class
        {
            // The as cast returns null when this control is not a TElement.
            return this as TElement;
        }
    }
}
