/*
 * Stores the docking window theme as a preference and applies it to the main window. The choice is
 * kept in mTheme and saved and loaded as an integer. Both loading and the editor's change event go
 * through SetTheme, which builds a new AvalonDock theme object and assigns it to the main window's
 * docking manager. The preference framework creates and disposes the preview and the theme editor
 * through the overrides. Because the editor writes back into mTheme before reapplying, a later
 * save stores the theme that was last applied.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using OblaTo.Controls.Preferences.ValueEdits;
using System.Windows.Markup;
using Xceed.Wpf.AvalonDock.Themes;
using ValraVo;
using ValraVo.Preference;

namespace OblaTo.Controls.Preferences
{
    public class DockTheme : BasePreferenceObject
    {
        /// <summary>
        /// Preview shown for this preference: a content control whose only content is a sample
        /// label.
        /// </summary>
        private class Preview : System.Windows.Controls.ContentControl, IPreferencePreview
        {
            Label label;
            IValraVoApplication Application;

            public Preview(IValraVoApplication application)
            {
                Application = application;

                label = new Label();
                label.Content = "Standard label text.";
                AddChild(label);
            }

            /// <summary>
            /// Returns the preview itself when TElement is a type it derives from or implements,
            /// otherwise null.
            /// </summary>
            public TElement GetElement<TElement>() where TElement : class
            {
                return this as TElement;
            }
        }

        Preview mPreview;
        ThemeEdit mEdit;

        ThemeEdit.Themes mTheme;

        public DockTheme(IValraVoApplication application)
            :base("DockTheme", application)
        {

        }

        public override void OnSavePreference(SharpDepend.Storage.CustomNode node)
        {
            // The enum is stored as its underlying int so that OnLoadPreference can cast it back.
            node.AddProperty("Theme", (int)mTheme);
        }

        public override void OnLoadPreference(SharpDepend.Storage.CustomNode node)
        {
            // A missing property yields 0, which is cast to whichever Themes member has that
            // value; an int that matches none of the three handled members makes SetTheme throw
            // NotSupportedException during load.
            mTheme = (ThemeEdit.Themes)node.GetPropertyValue<int>("Theme", 0);
            SetTheme(mTheme);
        }

        private void mEdit_OnValueChanged()
        {            
            mTheme = mEdit.Theme;
            SetTheme(mTheme);
        }

        private void SetTheme(ThemeEdit.Themes theme)
        {
            // Throws InvalidCastException if the host window is not a MainWindow.
            MainWindow window = ((MainWindow)Application.GetNativeApplication<App>().HostWindow);

            // Each case assigns a fresh theme instance to the docking manager.
            switch (theme)
            {
                case ThemeEdit.Themes.ExpressionDarkTheme:
                    window.dockingManager.Theme = new Xceed.Wpf.AvalonDock.Themes.ExpressionDarkTheme();
                    break;
                case ThemeEdit.Themes.ExpressionLightTheme:
                    window.dockingManager.Theme = new Xceed.Wpf.AvalonDock.Themes.ExpressionLightTheme();
                    break;
                case ThemeEdit.Themes.GenericTheme:
                    window.dockingManager.Theme = new Xceed.Wpf.AvalonDock.Themes.GenericTheme();
                    break;
                default:
                    throw new NotSupportedException("Theme of enum " + theme + " nor exist.");
            }
            
            List<ThemeBrush> brh = new List<ThemeBrush>();
            window.dockingManager.Theme.GetBrushes(brh);
        }

        protected override IPreferencePreview OnPreviewCreate()
        {
            mPreview = new Preview(Application);
            return mPreview;
        }

        protected override void OnPreviewDisposed()
        {
            mPreview = null;
        }

        protected override void OnEditCreate(List<IPreferenceValueEdit> tabs)
        {
            mEdit = new ThemeEdit();
            // The stored theme is selected before the handler is subscribed, so any change event
            // raised by SelectTheme does not reach mEdit_OnValueChanged.
            mEdit.SelectTheme(mTheme);
            mEdit.OnValueChanged += mEdit_OnValueChanged;
            mEdit.EditName = "Theme";
            tabs.Add(mEdit);
        }

        protected override void OnEditDisposed(List<IPreferenceValueEdit> tabs)
        {
            mEdit.OnValueChanged -= mEdit_OnValueChanged;
            mEdit = null;
        }
    }
}
