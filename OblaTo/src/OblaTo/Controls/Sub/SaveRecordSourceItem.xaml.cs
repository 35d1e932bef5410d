/*
 * A row control for one recordable source. It shows the source's name, a checkbox for IsRecordable
 * and a text box for the target file. The constructor fills the controls before hooking the
 * handlers, so the initial values cause no writes.
 */
namespace OblaTo.Controls.Sub
{
    using System.Windows;
    using System.Windows.Controls;
    using SoundEngine3.AudioContent;

    /// <summary>
    /// Interaction logic for SaveRecordSourceItem.xaml
    /// </summary>
    public partial class SaveRecordSourceItem : UserControl
    {
        public IRecordableSource RecordableSource { get; private set; }

        public SaveRecordSourceItem(IRecordableSource recordableSource)
        {
            InitializeComponent();

            this.RecordableSource = recordableSource;
            this.RecordSource.Text = recordableSource.Name;
            this.SaveEnable.IsChecked = recordableSource.IsRecordable;
            this.SaveEnable.Click += SaveEnable_Checked;
            this.SaveTo.Text = this.RecordableSource.RecordInformation.RecordToFile;
            this.SaveTo.TextChanged += SaveTo_TextChanged;
        }

        private void SaveTo_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Every text change builds a fresh RecordInfo with File storage and the current text.
            // Other values from the previous RecordInformation are not carried over.
            var rs = new RecordInfo();
            rs.RecordStorage = RecordStorage.File;
            rs.RecordToFile = SaveTo.Text;
            this.RecordableSource.RecordInformation = rs;
        }

        private void SaveEnable_Checked(object sender, RoutedEventArgs e)
        {
            // The handler is attached to Click. IsChecked is a bool?, so comparing with == true
            // maps an indeterminate (null) state to false.
            this.RecordableSource.IsRecordable = SaveEnable.IsChecked == true;
        }
    }
}
