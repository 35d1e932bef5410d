/*
 * Lists the sources that can be recorded and starts recording them. SetData stores the start
 * callback and adds a row for each source that is recordable at that moment. The Start record
 * button collects the listed sources that are still recordable and hands them to the callback. The
 * window closes, and the callback is dropped, only when the callback returns true, so a false
 * return leaves the window open for another try.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RaltaTo.Core.Storage;
using ValraVo;
using ValraVo.WindowsManager;
using Xamarin.Forms;
using RaltaTo.Classes.Primitives;
using RaltaTo.Controls.Sub.ListItems;
using ValraVo.WindowsManager.Windows;
using SoundEngine3.AudioContent;
using RaltaTo.Classes;

namespace RaltaTo.Windows
{
    class ZRecordSourcesToFiles : Grid, IWindowStartRecord
    {
        IValraVoApplication mApplication;
        IWindowBase mWindow;
        WindowStartRecordRun mWindowStartRecordRun;
        internal SimpleListBox RecordedSources = new SimpleListBox("Recordable sources");
        internal ZButton StartRecord = new ZButton();
        public ZRecordSourcesToFiles()
        {
            // Since this is the only star row, it takes all the height left over above the fixed
            // 60-unit button row, whatever its weight.
            RowDefinitions.Add(new RowDefinition() { Height = new GridLength(90, GridUnitType.Star) });
            RowDefinitions.Add(new RowDefinition() { Height = XExt.XSize(60) });
            ScrollView scrollView = new ScrollView();
            StackLayout stackLayout = new StackLayout();
            stackLayout.Children.Add(RecordedSources);
            scrollView.Content = stackLayout;
            Children.Add(scrollView);
            StartRecord.Text = "Start record";
            StartRecord.Clicked += StartRecord_Click;
            StartRecord.ZBackgroundColor = GlobalColors.GreenButtonColor;
            SetRow(StartRecord, 1);
            Children.Add(StartRecord);
        }
        
        #region IWindowContent

        public string Title
        {
            get
            {
                return "Start record";
            }
        }

        public void Initialize(IValraVoApplication application, IWindowBase window)
        {
            mApplication = application;
            mWindow = window;
        }

        #endregion

        #region IWindowStartRecord

        /// <summary>
        /// The list is cleared first, so a second call replaces the rows rather than appending to
        /// them. Sources that are not recordable now get no row.
        /// </summary>
        public void SetData(WindowStartRecordRun windowStartRecordRun, IEnumerable<IRecordableSource> recordableSources)
        {
            this.mWindowStartRecordRun = windowStartRecordRun;
            RecordedSources.Clear();
            foreach (IRecordableSource source in recordableSources)
            {
                if (source.IsRecordable)
                {
                    SaveRecordSourceItem saveRecordSourceItem = new SaveRecordSourceItem(source);
                    RecordedSources.Add(saveRecordSourceItem, saveRecordSourceItem, null);
                }
            }
        }

        #endregion

        public void OnShown(object parameter)
        {

        }
        private void StartRecord_Click(object sender, EventArgs e)
        {
            // IsRecordable is checked again at click time, so a source that stopped being
            // recordable after SetData is left out. The list's Count only sets the starting
            // capacity.
            List<IRecordableSource> selectedSources = new List<IRecordableSource>(RecordedSources.Count);
            foreach(object item in RecordedSources)
            {
                IRecordableSource rcs = (item as SaveRecordSourceItem).RecordableSource;
                if (rcs.IsRecordable)
                {
                    selectedSources.Add(rcs);
                }
            }
            // This needs SetData to have stored a callback. The callback's return value alone
            // decides whether the window closes.
            if (this.mWindowStartRecordRun(selectedSources))
            {
                mWindow.Close();
                mWindowStartRecordRun = null;
            }
        }
    }
}
