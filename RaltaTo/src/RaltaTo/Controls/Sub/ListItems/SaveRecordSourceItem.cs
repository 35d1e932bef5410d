/*
 * Binds one recordable source to a switch and a text entry, and writes user edits straight back
 * onto the source. The constructor fills the controls from the source, then attaches handlers, and
 * the handlers update the source on each change.
 */
using SoundEngine3.AudioContent;

using Xamarin.Forms.Xaml;
using Xamarin.Forms;
using RaltaTo.Classes.Primitives;
using RaltaTo.Classes;
using ValraVo;


namespace RaltaTo.Controls.Sub.ListItems
{
    /// <summary>
    /// One recordable source: a toggle for whether to record it and a text field for the file to
    /// save to.
    /// </summary>
    class SaveRecordSourceItem : Grid
    {
        public IRecordableSource RecordableSource { get; private set; }

        internal Entry SaveTo = new Entry();
        internal ZLabel RecordSource = new ZLabel();
        internal Switch SaveEnable = new Switch();

        public SaveRecordSourceItem(IRecordableSource recordableSource)
        {
            InitializeComponent();

            this.RecordableSource = recordableSource;

            RecordSource.Text = recordableSource.Name;
            SaveEnable.IsToggled = recordableSource.IsRecordable;
            // Subscribed only after IsToggled is set, so the initial value is not echoed back to
            // the source.
            SaveEnable.Toggled += SaveEnable_Checked;


            // Dereferences RecordInformation, so the source must already carry record info when
            // the item is built.
            SaveTo.Text = RecordableSource.RecordInformation.RecordToFile;
            SaveTo.TextChanged += SaveTo_TextChanged;
        }

        /// <summary>
        /// Places the switch in a fixed XSize(130) left column on row 0, with the name label beside
        /// it and the path entry below the label.
        /// </summary>
        private void InitializeComponent()
        {
            ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(XExt.XSize(130), GridUnitType.Absolute) });
            ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(50, GridUnitType.Star) });

            RowDefinitions.Add(new RowDefinition());
            RowDefinitions.Add(new RowDefinition());

            Grid.SetRow(SaveTo, 1);
            Grid.SetColumn(SaveTo, 1);
            Children.Add(SaveTo);

            Grid.SetRow(RecordSource, 0);
            Grid.SetColumn(RecordSource, 1);
            Children.Add(RecordSource);

            Grid.SetRow(SaveEnable, 0);
            Grid.SetColumn(SaveEnable, 0);
            Children.Add(SaveEnable);
        }

        /// <summary>
        /// Every keystroke replaces RecordInformation with a new file-based record info, so any
        /// other storage setting is overwritten.
        /// </summary>
        void SaveTo_TextChanged(object sender, TextChangedEventArgs e)
        {
            var recordInfo = new RecordInfo();
            recordInfo.RecordStorage = RecordStorage.File;
            recordInfo.RecordToFile = SaveTo.Text;

            RecordableSource.RecordInformation = recordInfo;
        }

        void SaveEnable_Checked(object sender, ToggledEventArgs e)
        {
            // e.Value is the switch's new state.
            RecordableSource.IsRecordable = e.Value;
        }
    }
}
