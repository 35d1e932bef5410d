/*
 * Lists the programs of one DSP plugin instance and lets the user search them, pick one or save a
 * new one. Setting CurrentDsp clears the search text and the list, then adds one row per program;
 * later changes arrive through OnProgramAdded, OnProgramRemoved and OnProgramsCleared. Typing goes
 * to the controller's SearchPrograms. Selecting a row calls UseProgram and closes the window, and
 * Save passes the current DSP and the entered text to SaveUserProgram.
 */
using SoundEngine3.DspPlugins;
using SoundEngine3.DspPlugins.Meta;
using Xamarin.Forms;
using RaltaTo.Classes;
using RaltaTo.Wrappers.Elements;
using RaltaTo.Core.Utils;
using ValraVo;
using ValraVo.WindowsManager;
using ValraVo.WindowsManager.Windows;

namespace RaltaTo.Windows
{
    class ZProgramFinder : Grid, IWindowProgramFinder, IViewer<WindowProgramFinderController>
    {
        IValraVoApplication mApplication;
        IWindowBase mWindow;

        WindowProgramFinderController mController;

        BaseDspPluginInstance mCurrentDsp;

        internal Classes.Primitives.ZEntry SearchText;
        internal Classes.Primitives.IListBox DspEffectsList;

        /// <summary>
        /// The UI is built here, so SearchText and DspEffectsList exist before the CurrentDsp
        /// setter uses them.
        /// </summary>
        public ZProgramFinder()
        {
            mController = new WindowProgramFinderController(this);
            InitializeComponent();
        }

        /// <summary>
        /// Row 0 is a fixed XSize(60) row holding the search entry, which expands, beside Save; row
        /// 1 takes the rest for the list. Windows uses ListBox and other platforms SimpleListBox,
        /// both behind IListBox.
        /// </summary>
        void InitializeComponent()
        {
            RowDefinitions.Add(new RowDefinition()
            {
                Height = XExt.XSize(60)
            });
            RowDefinitions.Add(new RowDefinition()
            {
                Height = new GridLength(1, GridUnitType.Star)
            });

            StackLayout entryContainer = new StackLayout();
            entryContainer.Orientation = StackOrientation.Horizontal;
            Children.Add(entryContainer);

            SearchText = new Classes.Primitives.ZEntry();
            SearchText.TextChanged += SearchText_TextChanged;
            SearchText.HorizontalOptions = LayoutOptions.FillAndExpand;
            entryContainer.Children.Add(SearchText);

            Classes.Primitives.ZButton saveButton = new Classes.Primitives.ZButton();
            saveButton.Text = "Save";
            saveButton.Clicked += Save_Clicked;
            entryContainer.Children.Add(saveButton);

            if (Device.OS == TargetPlatform.Windows)
            {
                DspEffectsList = new Classes.Primitives.ListBox("Programs");
            }
            else
            {
                DspEffectsList = new Classes.Primitives.SimpleListBox("Programs");
            }
            SetRow((View)DspEffectsList, 1);
            Children.Add((View)DspEffectsList);
        }

        private void Save_Clicked(object sender, System.EventArgs e)
        {
            // A null entry text is saved as an empty string.
            string searchText = SearchText.Text == null ? string.Empty : SearchText.Text;
            mApplication.Core.ZSController.SaveUserProgram(mCurrentDsp, searchText);
        }
        
        private void SearchText_TextChanged(object sender, TextChangedEventArgs e)
        {
            Controller.SearchPrograms(SearchText.Text);
        }
        
        /// <summary>
        /// item is the Program that AddProgram registered with the row, so the cast holds.
        /// </summary>
        private void DspEffectsList_SelectionChanged(object item)
        {
            Controller.UseProgram((Program)item);

            mWindow.Close();
        }

        #region PreControllerCode

        public string Title
        {
            get;
            set;
        }

        public BaseDspPluginInstance CurrentDsp
        {
            get
            {
                return mCurrentDsp;
            }
            // value must not be null, since its Programs are enumerated. Clearing the text raises
            // TextChanged when it differs, which runs SearchPrograms with an empty string.
            set
            {
                SearchText.Text = string.Empty;

                mCurrentDsp = value;
                DspEffectsList.Clear();

                foreach (Program program in value.Programs)
                {
                    AddProgram(program);
                }
            }
        }

        private void AddProgram(Program program)
        {
            Classes.Primitives.ListBoxItem plugin = new Classes.Primitives.ListBoxItem(
                XamarinFormsHelper.ResourceImage("Images/Icons/albumexp_parameters.png"),
                program.Name,
                program);
            DspEffectsList.Add(plugin, program, DspEffectsList_SelectionChanged);
        }

        public void Initialize(IValraVoApplication application, IWindowBase window)
        {
            mApplication = application;
            mWindow = window;
        }
        
        public void OnShown(object parameter)
        {
            
        }

        public void OnProgramAdded(Program program)
        {
            AddProgram(program);
        }

        public void OnProgramRemoved(Program program)
        {
            // Removes by the Program object that AddProgram used as the row key.
            DspEffectsList.Remove(program);
        }

        public void OnProgramsCleared()
        {
            DspEffectsList.Clear();
        }

        public WindowProgramFinderController Controller
        {
            get
            {
                return mController;
            }
        }

        #endregion
    }
}
