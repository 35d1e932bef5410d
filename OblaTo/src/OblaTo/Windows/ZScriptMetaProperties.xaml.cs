/*
 * Shows and edits a script's name, menu path and four-part version. Initialize creates a
 * ScriptMetaPropertiesController bound to this view. The controller calls the On* methods to fill
 * the fields, and OnVersionSuccess to flag each version part as valid or not. Keystrokes in the
 * version boxes are sent to the controller part by part. OK closes the window only when the
 * controller's Save succeeds.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using RaltaTo.Core;
using RaltaTo.Core.Utils;
using ValraVo;
using ValraVo.WindowsManager;
using ValraVo.WindowsManager.Windows;

namespace OblaTo.Windows
{
    /// <summary>
    /// Interaktionslogik für ZScriptMetaProperties.xaml
    /// </summary>
    public partial class ZScriptMetaProperties : UserControl, IScriptMetaProperties
    {
        IWindowBase mWindow;

        public ValraVo.WindowsManager.Windows.ScriptMetaPropertiesController Controller { get; private set; }

        public ZScriptMetaProperties()
        {
            InitializeComponent();
        }

        #region IScriptMetaProperties

        public string Title
        {
            get
            {
                return "Script properties";
            }
        }

        public void Initialize(IValraVoApplication application, IWindowBase window)
        {
            mWindow = window;
            // The controller is given this view so that it can call back into the On* methods.
            Controller = new ScriptMetaPropertiesController(this);
        }

        public void OnIconSet(SharpDepend.Datatypes.Texture image)
        {
            
        }

        public void OnScriptNameSet(string name)
        {
            ScriptLabel.Text = name;
        }

        public void OnShown(object parameter)
        {

        }

        public void OnVersionSet(System.Version version)
        {
            // Build and Revision are -1 when the System.Version has no such part. For example, 1.2
            // shows as 1, 2, -1, -1.
            ScriptVersion1.Text = version.Major.ToString();
            ScriptVersion2.Text = version.Minor.ToString();
            ScriptVersion3.Text = version.Build.ToString();
            ScriptVersion4.Text = version.Revision.ToString();
        }

        public void OnScriptMenuPathSet(string path)
        {
            ScriptMenuPath.Text = path;
        }

        #endregion

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // If Save returns false, the window stays open so the input can be corrected.
            if (Controller.Save())
                mWindow.Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            mWindow.Close();
        }

        private void ScriptVersion1_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            int i;
            // Typed input is dropped unless it parses as an int. For example, "7" is accepted,
            // while "a" and a lone "-" are rejected.
            e.Handled = !int.TryParse(e.Text, out i);
        }

        private void ScriptVersion1_TextChanged(object sender, TextChangedEventArgs e)
        {
            // This check skips changes that come before Initialize has created the Controller.
            if (Controller != null)
            {
                var s = (TextBox)sender;

                // The four version boxes share this handler, and the part is chosen by the
                // element's Name. A renamed box would match no case and be ignored.
                switch(s.Name)
                {
                    case "ScriptVersion1":
                        Controller.SetVersion(s.Text, VersionPart.Major);
                        break;
                    case "ScriptVersion2":
                        Controller.SetVersion(s.Text, VersionPart.Minor);
                        break;
                    case "ScriptVersion3":
                        Controller.SetVersion(s.Text, VersionPart.Build);
                        break;
                    case "ScriptVersion4":
                        Controller.SetVersion(s.Text, VersionPart.Revision);
                        break;
                }
            }
        }

        public void OnVersionSuccess(bool success, VersionPart verionPart)
        {
            switch(verionPart)
            {
                case VersionPart.Major:
                    // A part the controller rejects turns its box red, and a later accepted value
                    // makes it transparent again.
                    ScriptVersion1.Background = success ? Brushes.Transparent : Brushes.Red;
                    break;
                case VersionPart.Minor:
                    ScriptVersion2.Background = success ? Brushes.Transparent : Brushes.Red;
                    break;
                case VersionPart.Build:
                    ScriptVersion3.Background = success ? Brushes.Transparent : Brushes.Red;
                    break;
                case VersionPart.Revision:
                    ScriptVersion4.Background = success ? Brushes.Transparent : Brushes.Red;
                    break;
            }
        }
    }
}
