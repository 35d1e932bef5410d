/*
 * Lets the user pick which recordable sources to record, then hands the chosen ones to a callback.
 * SetData stores the callback and fills the list with one SaveRecordSourceItem for each source
 * that is recordable at that moment. Start Record collects the items' sources that are still
 * recordable, closes the window and only then invokes the callback with them. Cancel closes
 * without invoking it. SetData must run before Start Record is clicked, because the stored
 * callback is invoked without a null check.
 */
using System;
using System.Collections.Generic;
using SoundEngine3.AudioContent;
using ValraVo;
using ValraVo.WindowsManager;
using ValraVo.WindowsManager.Windows;
using OblaTo.Controls.Sub;

namespace OblaTo.Windows
{
    /// <summary>
    /// Interaction logic for ZRecordSourcesToFiles.xaml
    /// </summary>
    public partial class ZRecordSourcesToFiles : IWindowStartRecord
    {
        IValraVoApplication mApplication;
        IWindowBase mWindow;
        WindowStartRecordRun mWindowStartRecordRun;

        public ZRecordSourcesToFiles()
        {
            InitializeComponent();
        }

        #region IWindowContent

        public string Title
        {
            get { return "Start record"; }
        }

        public void Initialize(IValraVoApplication application, IWindowBase window)
        {
            mApplication = application;
            mWindow = window;
        }

        #endregion

        #region IWindowStartRecord

        public void SetData(WindowStartRecordRun windowStartRecordRun,
            IEnumerable<IRecordableSource> recordableSources)
        {
            mWindowStartRecordRun = windowStartRecordRun;

            RecordedSources.Items.Clear();
            foreach (var source in recordableSources)
            {
                // Sources that are not recordable when SetData runs never get an item, so they
                // can't be chosen.
                if (source.IsRecordable == false)
                    continue;
                var item = new SaveRecordSourceItem(source);
                RecordedSources.Items.Add(item);
            }
        }
        #endregion

        #region IWindowContent

        public void OnShown(object parameter)
        {
        }

        #endregion

        private void StartRecord_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The item count is an upper bound on how many sources can be selected, so it serves
            // as the initial capacity.
            var selectedSources = new List<IRecordableSource>(RecordedSources.Items.Count);
            foreach (var item in RecordedSources.Items)
            {
                var selectedSource = (item as SaveRecordSourceItem).RecordableSource;
                // IsRecordable is read again at click time, so a source that stopped being
                // recordable after SetData is left out.
                if (selectedSource.IsRecordable)
                {
                    selectedSources.Add(selectedSource);
                }
            }
            // The window is already closed when the callback runs, so the recording starts after
            // this dialog is gone.
            mWindow.Close();
            mWindowStartRecordRun(selectedSources);
            // Dropping the callback after its single call leaves the dialog holding no reference
            // to the caller's delegate.
            mWindowStartRecordRun = null;
        }

        private void Cancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            mWindow.Close();
            // Cancel discards the callback without calling it, so nothing is passed on to record.
            mWindowStartRecordRun = null;
        }
    }
}
