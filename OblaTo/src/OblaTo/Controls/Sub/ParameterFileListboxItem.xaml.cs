/*
 * Shows one file-valued parameter as a label, a display text and a button. Clicking the button
 * lets the user pick a file through an open-file dialog built from the parameter's space-separated
 * extensions. The chosen file is copied into the album through the application's core controller,
 * and the returned ContentFile becomes the parameter's raw object value. Dispose unsubscribes from
 * the parameter.
 */
using Microsoft.Win32;
using SoundEngine3;
using SoundEngine3.DspPlugins.Meta;
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using RaltaTo.Core.DspHost;
using ValraVo;
using RaltaTo.Core.Album;

namespace OblaTo.Controls.Sub
{
    /// <summary>
    /// Interaction logic for ParameterFileListboxItem.xaml
    /// </summary>
    public partial class ParameterFileListboxItem : UserControl, IParameterControl, IDisposable
    {
        private static readonly string NO_FILE_SET = "File not set.";

        public ParameterProperties Parameter { get; private set; }
        

        private IValraVoApplication mApplication;

        /// <summary>
        /// Default constructor. Causes optional initialization of components.
        /// </summary>
        /// <param name="parameter">Parameter to initialize from.</param>
        public ParameterFileListboxItem(ParameterProperties parameter, IValraVoApplication application)
        {
            mApplication = application;
            InitializeComponent();
            Parameter = parameter;
            ParameterLabel.Text = Parameter.Label;
            ParameterDisplay.Text = Parameter.Display;
           
            // When the parameter has no display text, the button shows the fixed "File not set."
            // text instead of being empty.
            if (parameter.Display == null)
            {
                ParameterButton.Content = NO_FILE_SET;
            }
            else
            {
                ParameterButton.Content = parameter.Display;
            }


            // This subscription must be undone by Dispose, so the parameter stops referencing this
            // control.
            parameter.OnValueChanged += parameter_OnValueChanged;

        }

        private void parameter_OnValueChanged(ParameterProperties parameter)
        {
        }

        private void ButtonClicked(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();

            StringBuilder str = new StringBuilder();
            // Each extension becomes a description and pattern pair, and the pairs are joined by
            // '|'. For example, "*.wav *.mp3" gives "*.wav|*.wav|*.mp3|*.mp3".
            string[] exts = Parameter.FileExtensions.Split(' ');
            for(int i = 0; i < exts.Length; i++)
            {
                string ext = exts[i];
                str.Append(ext);
                str.Append("|");
                str.Append(ext);
                if(i != exts.Length -1)
                {
                    str.Append("|");
                }
            }

            openFileDialog.Filter = str.ToString();
            // FilterIndex is 1-based, so the first extension is preselected.
            openFileDialog.FilterIndex = 1;
            // ShowDialog returns a nullable bool, so comparing with true treats both cancel and
            // null as no choice.
            if (openFileDialog.ShowDialog() == true)
            {
                string filename = openFileDialog.FileName;
                ContentFile file = mApplication.Core.ZSController.CopyFileItemToAlbum(filename);

                // The parameter receives the copied album file returned by CopyFileItemToAlbum,
                // not the path the user picked.
                Parameter.RawObjectValue = file;
            }
        }

        #region IParameterControl Members

        public void InsertParameterControlState(bool isInserting)
        {
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            Parameter.OnValueChanged -= parameter_OnValueChanged;
            Parameter = null;
        }

        #endregion
    }
}
