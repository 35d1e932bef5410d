/*
 * A preferences window that lists the preference manager's entries, filtered by a search box, and
 * shows the selected entry's edit controls as tabs next to its preview control. Changing the
 * selection unloads the preference shown before, and only then builds the new one's controls. The
 * constructor wraps the control in a tool window, and ShowDialog shows that window modally.
 */
using System.Windows;
using System.Windows.Controls;
using ValraVo;
using OblaTo.Classes;

namespace PrireNex_3_WindowsDesktop.Windows
{
    public partial class ZPreference : UserControl
    {
        private IValraVoApplication mApplication;
        private ValraVo.Preference.BasePreferenceObject mPreference;

        public Window ParentWindow { get; private set; }
        
        public ZPreference(IValraVoApplication application)
        {
            mApplication = application;
            this.InitializeComponent();

            ParentWindow = WindowFactory.GetToolWindow("Preferences", this, application.HostWindow);

            // An empty filter fills the list with every preference.
            RefreshPreferences(string.Empty);
        }

        private void RefreshPreferences(string contains)
        {
            // While PreferenceList is null the refresh does nothing.
            if (PreferenceList != null)
            {
                // Each refresh rebuilds the list from the manager, so the previous filter's
                // results never remain.
                PreferenceList.Items.Clear();
                if (contains.Length > 0)
                {
                    // The match is case-insensitive and partial: "audio" finds "Audio" and
                    // "Audio output".
                    string content = contains.ToLower();
                    foreach (var preference in mApplication.Core.PreferenceManager.Preferences)
                    {
                        if (preference.Name.ToLower().Contains(content))
                            PreferenceList.Items.Add(preference);
                    }
                }
                else
                {
                    foreach (var preference in mApplication.Core.PreferenceManager.Preferences)
                    {
                        PreferenceList.Items.Add(preference);
                    }
                }

                // The first match is selected whenever there is one, and with no matches the
                // selection stays empty.
                if (PreferenceList.Items.Count > 0)
                    PreferenceList.SelectedIndex = 0;
            }
        }

        public void ShowDialog()
        {
            ParentWindow.ShowDialog();
        }

        private void SearchPreference_TextChanged(object sender, TextChangedEventArgs e)
        {
            RefreshPreferences(SearchPreference.Text);
        }

        private void PreferenceList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // This is null when the list is empty. SelectPreference then unloads the current
            // preference but does not clear the containers.
            var preference = (ValraVo.Preference.BasePreferenceObject)PreferenceList.SelectedItem;
            SelectPreference(preference);
        }

        private void SelectPreference(ValraVo.Preference.BasePreferenceObject preference)
        {
            // The previous preference is unloaded before the field moves on, so Unload runs once
            // per replaced selection.
            if (mPreference != null)
                mPreference.Unload();

            mPreference = preference;
  
            if (preference != null)
            {
                SetPreferenceEditControl(mPreference.GetPreferenceEditControl());
                SetPreferencePreviewControl(mPreference.GetPreferencePreviewControl());
            }
        }

        private void SetPreferencePreviewControl(ValraVo.Preference.IPreferencePreview element)
        {
            // Clearing first keeps exactly one preview element in the container.
            PreviewContainer.Children.Clear();
            PreviewContainer.Children.Add(element.GetElement<UIElement>());
        }

        /// <summary>
        /// Builds one tab per edit element, with its EditName as the header and its element as the
        /// content, and selects the first tab if there is any.
        /// </summary>
        private void SetPreferenceEditControl(System.Collections.Generic.List<ValraVo.Preference.IPreferenceValueEdit> elements)
        {
            EditContainer.Items.Clear();
            foreach (var element in elements)
            {
                var newTab = new TabItem { Header = element.EditName, Content = element.GetElement<UIElement>() };
                EditContainer.Items.Add(newTab);
            }

            if (EditContainer.Items.Count > 0)
                EditContainer.SelectedIndex = 0;
        }
    }
}
