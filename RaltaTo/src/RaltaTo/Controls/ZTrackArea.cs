/*
 * A page that shows the track-area graphics display above a scrolling toolbar. The toolbar holds
 * four tool toggles, a fill-screen button, a snap picker and a pattern picker. The constructor
 * builds the display and the toggles, but the pickers, and the scroll view that puts the toolbar
 * on screen, are added only in Initialize, because the pickers need the application. A click on a
 * checked toggle sets TrackAreaManager.Tool for good, while pressing and holding a toggle switches
 * the tool for the length of the press and then restores it. Snap and pattern pickers are filled
 * and selected by callbacks from the core, and the user's picks are written back to
 * TrackAreaManager.CurrentSnap or ZSController.SelectedPattern. OnFocus and OnUnfocus turn the
 * display on and off and subscribe to the app's window events only while this page has focus.
 */
using System;
using SharpDepend;
using SharpDepend.Classes;
using SharpDepend.Datatypes;
using static SharpDepend.Manager;
using Xamarin.Forms;
using RaltaTo.Classes;
using RaltaTo.Classes.Primitives;
using RaltaTo.Controls.Sub.ListItems;
using ValraVo;
using ValraVo.ApplicationInterface;
using ValraVo.Scripts;
using ValraVo.Sequencer;
using ValraVo.TrackArea;
using MouseCursor = ValraVo.TrackArea.MouseCursor;
using PrireNex_3;

namespace RaltaTo.Controls
{
    public class ZTrackArea : Grid, ITrackAreaInterface
    {
        /// <summary>
        /// Value of mFastTool when no press-and-hold tool switch is active.
        /// </summary>
        private const ToolButton InvalidTool = (ToolButton)(-1);
        #region Variables
        IValraVoApplication mApplication;
        /// <summary>
        /// Container for the graphics display; it is shown and hidden together with the display.
        /// </summary>
        Grid RendererPlaceholder;

        StackLayout buttons;
        internal ZAdvancePicker SnapVariable;
        internal ZAdvancePicker PatternsList;
        /// <summary>
        /// Also used as the toggle group name, so all four tool toggles are grouped under it.
        /// </summary>
        private const string GROUP_NAME = "TrackArea";
        private const double TOGGLEBUTTON_WIDTH = 65;
        private const double BUTTON_WIDTH = 53;
        #endregion
        public string Name
        {
            get { return GROUP_NAME; }
        }

        public string Image { get { return "Images/Icons/menu_trackarea.png"; } }

        public ZTrackArea()
        {
            // Row 0 takes all remaining height for the renderer; row 1 is 60 scaled units for the
            // toolbar.
            RowDefinitions.Add(new RowDefinition() { Height = new GridLength(100, GridUnitType.Star) });
            RowDefinitions.Add(new RowDefinition() { Height = new GridLength(XExt.XSize(60), GridUnitType.Absolute) });

            RendererPlaceholder = new Grid();
            RendererPlaceholder.BackgroundColor = Xamarin.Forms.Color.Black;
            RendererPlaceholder.HorizontalOptions = LayoutOptions.FillAndExpand;
            RendererPlaceholder.VerticalOptions = LayoutOptions.FillAndExpand;

            Children.Add(RendererPlaceholder);

            CurrentGraphicsHost = GraphicsDisplayManager.CreateGraphicsDisplay();
            // The display stays disabled until OnFocus.
            CurrentGraphicsHost.Enable = false;
            GraphicsDisplayManager.AddMultitouch(CurrentGraphicsHost);
            // The display is added as a View, so the created display must derive from View for
            // this cast to work.
            RendererPlaceholder.Children.Add(CurrentGraphicsHost as View);

            buttons = new StackLayout();
            // The strip is filled here but reaches the screen only when AddControlsLast wraps it
            // in a scroll view.
            buttons.HeightRequest = XExt.XSize(42);
            buttons.Orientation = StackOrientation.Horizontal;



            ZToggleButton panner = new ZToggleButton();
            ZToggleButton.Group(GROUP_NAME, panner);
            // Pan is the toggle shown as selected when the page is first built.
            panner.IsChecked = true;
            panner.SetXWidth(TOGGLEBUTTON_WIDTH);
            panner.SetXHeight(TOGGLEBUTTON_WIDTH);
            panner.BaseButton.Image = XamarinFormsHelper.ResourceImage("Images/Icons/move2.png");
            panner.TouchDown += Pan_TouchDown;
            panner.TouchUp += Pan_Selector_Pen_Erase_TouchUp;
            panner.Clicked += Pan_Clicked;
            buttons.Children.Add(panner);

            ZToggleButton zs = new ZToggleButton();
            ZToggleButton.Group(GROUP_NAME, zs);
            zs.SetXWidth(TOGGLEBUTTON_WIDTH);
            zs.SetXHeight(TOGGLEBUTTON_WIDTH);
            zs.BaseButton.Image = XamarinFormsHelper.ResourceImage("Images/Icons/icon_select.png");
            zs.TouchDown += Selector_TouchDown;
            zs.TouchUp += Pan_Selector_Pen_Erase_TouchUp;
            zs.Clicked += Selector_Clicked;
            buttons.Children.Add(zs);

            ZToggleButton penner = new ZToggleButton();
            ZToggleButton.Group(GROUP_NAME, penner);
            penner.SetXWidth(TOGGLEBUTTON_WIDTH);
            penner.SetXHeight(TOGGLEBUTTON_WIDTH);
            penner.BaseButton.Image = XamarinFormsHelper.ResourceImage("Images/Icons/pen.png");
            penner.TouchDown += Pen_TouchDown;
            penner.TouchUp += Pan_Selector_Pen_Erase_TouchUp;
            penner.Clicked += pen_Clicked;
            buttons.Children.Add(penner);

            ZToggleButton erasor = new ZToggleButton();
            ZToggleButton.Group(GROUP_NAME, erasor);
            erasor.SetXWidth(TOGGLEBUTTON_WIDTH);
            erasor.SetXHeight(TOGGLEBUTTON_WIDTH);
            erasor.BaseButton.Image = XamarinFormsHelper.ResourceImage("Images/Icons/delete.png");
            erasor.TouchDown += Erase_TouchDown;
            erasor.TouchUp += Pan_Selector_Pen_Erase_TouchUp;
            erasor.Clicked += erase_Clicked;
            buttons.Children.Add(erasor);


            ZButton fillScreenButton = new ZButton();
            fillScreenButton.SetXWidth(BUTTON_WIDTH);
            fillScreenButton.SetXHeight(BUTTON_WIDTH);
            fillScreenButton.Image = XamarinFormsHelper.ResourceImage("Images/Icons/icon_fillscreen.png");
            fillScreenButton.Clicked += FillScreen_Clicked;
            buttons.Children.Add(fillScreenButton);
        }

        /// <summary>
        /// Called from Initialize after mApplication is set, because both pickers take the
        /// application in their constructors.
        /// </summary>
        private void AddControlsLast()
        {
            SnapVariable = new ZAdvancePicker(mApplication);
            SnapVariable.Title = "Snap";
            SnapVariable.HorizontalOptions = LayoutOptions.FillAndExpand;
            SnapVariable.MinimumWidthRequest = XExt.XSize(this, 200);
            SnapVariable.WidthRequest = XExt.XSize(this, 200);
            SnapVariable.SelectedIndexChanged += SnapVariable_SelectionChanged;
            buttons.Children.Add(SnapVariable);

            PatternsList = new ZAdvancePicker(mApplication);
            // Pattern entries are displayed with PatternListItem views.
            PatternsList.Items.SetItemDisplayView<PatternListItem>();
            PatternsList.Title = "Pattern";
            PatternsList.HorizontalOptions = LayoutOptions.FillAndExpand;
            PatternsList.MinimumWidthRequest = XExt.XSize(this, 200);
            PatternsList.WidthRequest = XExt.XSize(this, 200);
            PatternsList.SelectedIndexChanged += PatternsList_SelectedIndexChanged;
            buttons.Children.Add(PatternsList);

            // The toolbar scrolls sideways when it is wider than the page and sits in row 1.
            ScrollView view = new ScrollView();
            view.Orientation = ScrollOrientation.Horizontal;
            view.Content = buttons;
            SetRow(view, 1);
            Children.Add(view);
        }

        /// <summary>
        /// Holds the tool that was active before a press-and-hold, or InvalidTool when no hold is
        /// in progress.
        /// </summary>
        ToolButton mFastTool = InvalidTool;
        private void SetFastTool(ToolButton fastTool)
        {
            // Only the first touch-down saves and switches the tool. For example, with Pen active,
            // holding Pan saves Pen and selects Pan. Pressing Erase during that hold changes
            // nothing, and the release then restores Pen.
            if (mFastTool == InvalidTool)
            {
                mFastTool = mApplication.Core.TrackAreaManager.Tool;
                mApplication.Core.TrackAreaManager.Tool = fastTool;
            }
        }

        private void Pan_TouchDown(object sender, EventArgs e)
        {
            SetFastTool(ToolButton.Pan);
        }

        private void Selector_TouchDown(object sender, EventArgs e)
        {
            SetFastTool(ToolButton.Selector);
        }
        private void Pen_TouchDown(object sender, EventArgs e)
        {
            SetFastTool(ToolButton.Pen);
        }
        private void Erase_TouchDown(object sender, EventArgs e)
        {
            SetFastTool(ToolButton.Erase);
        }
        /// <summary>
        /// All four toggles share this release handler, which restores the saved tool and clears
        /// the saved value.
        /// </summary>
        private void Pan_Selector_Pen_Erase_TouchUp(object sender, EventArgs e)
        {
            mApplication.Core.TrackAreaManager.Tool = mFastTool;
            mFastTool = InvalidTool;
        }

        public void Initialize(IValraVoApplication application)
        {
            mApplication = application;

            AddControlsLast();

            // Registering this page as the host's track-area interface lets the snap and pattern
            // callbacks below reach it.
            mApplication.Core.ZSController.HostApplication.TrackAreaInterface = this;

            ((application.HostWindow as MainPage)).OnHamburgerMenuVisibilityChanged += (showed) =>
            {
                // Touch input to the display is switched off while the hamburger menu is shown and
                // back on when it is hidden.
                TouchManager.Instance.EnableListener((ITouchListener)CurrentGraphicsHost, !showed);
            };
        }

        private void FillScreen_Clicked(object sender, EventArgs e)
        {
            mApplication.Core.TrackAreaManager.AnimateCameraToToggleFillObjects();
        }


        private void CurrentGraphicsHost_PointUp(ref TouchLocation location, int id, int touchCount)
        {
            // Re-enables touch handling in the track-area manager when a touch point is released.
            mApplication.Core.TrackAreaManager.TouchEnabled = true;
        }

        #region Beat snap
        public void OnBeatSnapAdded(Snap snap)
        {
            // Snaps are listed in the order they are reported.
            SnapVariable.Items.Add(snap);
        }

        public void OnBeatSnapSelected(Snap snap)
        {
            SnapVariable.SelectedItem = snap;
        }

        private void SnapVariable_SelectionChanged(object sender, EventArgs e)
        {
            // SelectedItem is null when nothing is picked, which the check below skips so
            // CurrentSnap keeps its value.
            Snap selectedVariable = (Snap)SnapVariable.SelectedItem;

            if (selectedVariable != null)
            {
                mApplication.Core.TrackAreaManager.CurrentSnap = selectedVariable;
            }
        }

        #endregion

        #region Patterns

        private void PatternsList_SelectedIndexChanged(object sender, EventArgs e)
        {
            // As with snaps, a null selection leaves the selected pattern unchanged.
            SoundEngine3.SequenceContent.Pattern selectedPattern = (SoundEngine3.SequenceContent.Pattern)PatternsList.SelectedItem;

            if (selectedPattern != null)
                mApplication.Core.ZSController.SelectedPattern = selectedPattern;
        }



        #endregion

        public void OnFocus()
        {
            // Showing the display again reverses what OnUnfocus and the window-show handler do.
            CurrentGraphicsHost.Enable = true;
            RendererPlaceholder.IsVisible = true;
            // These window events are subscribed only while this page has focus, so they cannot
            // toggle the display of a hidden page.
            App.OnFirstWindowShow += ZWindow_OnFirstWindowShow;
            App.OnLastWindowHide += ZWindow_OnLastWindowHide;
        }

        public void OnUnfocus()
        {
            CurrentGraphicsHost.Enable = false;
            RendererPlaceholder.IsVisible = false;
            App.OnFirstWindowShow -= ZWindow_OnFirstWindowShow;
            App.OnLastWindowHide -= ZWindow_OnLastWindowHide;
        }

        /// <summary>
        /// Another window has opened over the page, so the display is turned off and hidden.
        /// </summary>
        private void ZWindow_OnFirstWindowShow()
        {
            CurrentGraphicsHost.Enable = false;
            RendererPlaceholder.IsVisible = false;
        }
        /// <summary>
        /// The last open window has closed, so the display is turned back on and shown.
        /// </summary>
        private void ZWindow_OnLastWindowHide()
        {
            CurrentGraphicsHost.Enable = true;
            RendererPlaceholder.IsVisible = true;
        }

        public void OnMouseCursorChange(MouseCursor cursor)
        {

        }

    #region Clicked
        private void Pan_Clicked(object sender, EventArgs e)
        {
            // Only a click that leaves the toggle checked changes the tool; a click that unchecks
            // it leaves the current tool as it is.
            if ((sender as ZToggleButton).IsChecked)
                mApplication.Core.TrackAreaManager.Tool = ToolButton.Pan;
        }
        private void Selector_Clicked(object sender, EventArgs e)
        {
            if ((sender as ZToggleButton).IsChecked)
                mApplication.Core.TrackAreaManager.Tool = ToolButton.Selector;
        }
        private void pen_Clicked(object sender, EventArgs e)
        {
            if ((sender as ZToggleButton).IsChecked)
                mApplication.Core.TrackAreaManager.Tool = ToolButton.Pen;
        }
        private void erase_Clicked(object sender, EventArgs e)
        {
            if ((sender as ZToggleButton).IsChecked)
                mApplication.Core.TrackAreaManager.Tool = ToolButton.Erase;
        }

        #endregion

        #region Pattern list actions

        public void OnPatternSelected(SoundEngine3.SequenceContent.Pattern pattern)
        {
            PatternsList.SelectedItem = pattern;
        }

        public void OnAddPattern(SoundEngine3.SequenceContent.Pattern pattern)
        {
            // New patterns go to the top, so the picker lists them newest first.
            PatternsList.Items.Insert(0, pattern);
        }

        public void OnRemovePattern(SoundEngine3.SequenceContent.Pattern pattern)
        {
            PatternsList.Items.Remove(pattern);
        }

        public void OnPatternUpdated(SoundEngine3.SequenceContent.Pattern pattern)
        {
            // The current index is assigned to itself; the pattern argument is not used.
            PatternsList.SelectedIndex = PatternsList.SelectedIndex;
        }

        public void OnPatternIndexChanged(SoundEngine3.SequenceContent.Pattern pattern, int newIndex)
        {
            PatternsList.Items.Remove(pattern);
            // The picker is newest first, so the position is counted from the end. With three
            // patterns, Count is 2 after the removal, so newIndex 0 inserts at 2 (the bottom) and
            // newIndex 2 inserts at 0 (the top).
            PatternsList.Items.Insert(PatternsList.Items.Count - newIndex, pattern);
        }

        #endregion


        /// <summary>
        /// Set once in the constructor; OnFocus, OnUnfocus, the window handlers and the menu
        /// listener all switch this display.
        /// </summary>
        public IGraphicsDisplay CurrentGraphicsHost { get; private set; }
    }
}
