/*
 * Lets the user browse, apply and save the programs of one DSP effect. Setting CurrentDsp fills
 * the list with that effect's programs. Typing forwards the text to WindowProgramFinderController
 * as a search, and its results come back through OnProgramAdded, OnProgramRemoved and
 * OnProgramsCleared. Selecting an entry applies it through the controller, and Save stores the
 * current effect as a user program named by the search text.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using OblaTo.Controls.Sub.Vendors;

using RaltaTo;
using RaltaTo.Core;
using RaltaTo.Core.Utils;

using SoundEngine3.DspPlugins;
using SoundEngine3.DspPlugins.Meta;
using SoundEngine3.AudioContent;

using ValraVo;
using ValraVo.DspHost;

using ValraVo.WindowsManager;
using ValraVo.WindowsManager.Windows;

namespace OblaTo.Controls
{
    public partial class ZProgramFinder : UserControl, IWindowProgramFinder
    {
        private IValraVoApplication mApplication;
        private IWindowBase mWindow;

        private WindowProgramFinderController mController;

        private BaseDspPluginInstance mCurrentDsp;

        public ZProgramFinder()
        {
            // Created before InitializeComponent, so Controller is already set if a text or list
            // handler fires while the XAML loads; the application and window arrive only through
            // Initialize.
            mController = new WindowProgramFinderController(this);

            InitializeComponent();
        }

        private void SearchText_TextChanged(object sender, TextChangedEventArgs e)
        {
            Controller.SearchPrograms(SearchText.Text);
        }

        private void DspEffectsList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clearing the list drops the selection to null, so UseProgram can also receive null;
            // the cast requires every list item to be a Program.
            var sel = (Program)DspEffectsList.SelectedItem;

            Controller.UseProgram(sel);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Closes the window supplied to Initialize.
            mWindow.Close();
        }

        public string Title
        {
            get
            {
                // Always empty; the setter ignores its value.
                return string.Empty;
            }
            set
            {
            }
        }

        public BaseDspPluginInstance CurrentDsp
        {
            get
            {
                return mCurrentDsp;
            }
            set
            {
                mCurrentDsp = value;

                // Clearing first drops the previous effect's presets; value must be non-null.
                DspEffectsList.Items.Clear();

                foreach (var prog in mCurrentDsp.Programs)
                    DspEffectsList.Items.Add(prog);
            }
        }

        public void Initialize(IValraVoApplication application, IWindowBase window)
        {
            mApplication = application;
            mWindow = window;
        }

        public void OnShown(object parameter)
        {
        }

        public WindowProgramFinderController Controller
        {
            get { return mController; }
        }

        private void Save_Clicked(object sender, RoutedEventArgs e)
        {
            // The search box doubles as the name field: the typed text becomes the saved program's
            // name, and the effect saved is CurrentDsp.
            mApplication.Core.ZSController.SaveUserProgram(CurrentDsp, SearchText.Text);
        }

        /// <summary>
        /// These callbacks mirror search results into the same list that the CurrentDsp setter also
        /// rewrites.
        /// </summary>
        public void OnProgramAdded(Program program)
        {
            DspEffectsList.Items.Add(program);
        }

        public void OnProgramRemoved(Program program)
        {
            DspEffectsList.Items.Remove(program);
        }

        public void OnProgramsCleared()
        {
            DspEffectsList.Items.Clear();
        }
    }
}
