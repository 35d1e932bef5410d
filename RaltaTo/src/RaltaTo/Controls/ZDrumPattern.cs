/*
 * Builds the drum pattern roll screen: a multitouch graphics display fills the top grid row, and a
 * bottom strip holds buttons and two pickers, one for patterns and one for tracks. Initialize must
 * run before any handler or callback fires, because it stores the application, appends the pickers
 * and creates the controller that the buttons drive. Picker selections and button clicks flow into
 * the core and the controller. The On... callbacks flow the other way, mirroring pattern and track
 * changes from the core into the pickers. Focus changes and app window events switch the display's
 * input and visibility on and off together.
 */
using System;
using System.Collections.Generic;
using static SharpDepend.Manager;
using SharpDepend;
using SharpDepend.Classes;
using ValraVo.ApplicationInterface;
using Xamarin.Forms;
using ValraVo;
using RaltaTo.Classes.Primitives;
using RaltaTo.Classes;
using SoundEngine3.SequenceContent;
using RaltaTo.Controls.Sub.ListItems;
using RaltaTo.Core.Utils;
using PrireNex_3;

namespace RaltaTo.Controls
{
    public class ZDrumPattern : 
            Grid, 
            IDrumPatternRollInterface,
            IViewer<DrumPatternRollController>
    {
        /// <summary>
        /// Null until Initialize runs, so every handler that reaches into the core depends on
        /// Initialize having been called first.
        /// </summary>
        private IValraVoApplication mApplication;

        public IGraphicsDisplay CurrentGraphicsHost { get; private set; }

        private View mDisplay;

        private ZAdvancePicker SequenceList;

        private StackLayout buttons;
        private ZButton editSelectedInstrument;

        /// <summary>
        /// Created in AddComponentsLast, not in the constructor, so it stays null until Initialize
        /// runs.
        /// </summary>
        internal ZAdvancePicker PatternsList;

        const string GROUP_NAME = "DrumPattern";

        const double TOGGLEBUTTON_WIDTH = 65d;
        const double BUTTON_WIDTH = 53d;


        public string Name
        {
            get { return "DrumPatternRoll"; }
        }

        public string Image
        {
            get { return "Images/Icons/menu_drumpads.png"; }
        }



        public DrumPatternRollController Controller
        {
            get;
            private set;
        }

        public ZDrumPattern()
        {
            // Row 0 takes all remaining height for the display; row 1 has a fixed, scaled height
            // of 60 for the button strip.
            RowDefinitions.Add(new RowDefinition() { Height = new GridLength(100d, GridUnitType.Star) });
            RowDefinitions.Add(new RowDefinition() { Height = new GridLength(XExt.XSize(60d), GridUnitType.Absolute) });
            

            CurrentGraphicsHost = GraphicsDisplayManager.CreateGraphicsDisplay();
            GraphicsDisplayManager.AddMultitouch(CurrentGraphicsHost);
            // The display object is also a View, so the same instance is the touch surface and the
            // grid child in row 0.
            mDisplay = (View)CurrentGraphicsHost; 
            Children.Add(mDisplay);

            buttons = new StackLayout() { HeightRequest = XExt.XSize(64d), Orientation = StackOrientation.Horizontal };
            buttons.SetValue(Grid.RowProperty, 1);
            Children.Add(buttons);

            {                
                var piano = new ZToggleButton();
                // Both toggles are registered under GROUP_NAME; piano starts checked, but that
                // alone does not set Controller.Room.
                ZToggleButton.Group(GROUP_NAME, piano);
                piano.IsChecked = true;
                piano.SetXWidth(TOGGLEBUTTON_WIDTH);
                piano.SetXHeight(TOGGLEBUTTON_WIDTH);
                piano.BaseButton.Image = XamarinFormsHelper.ResourceImage("Images/Icons/piano.png");

                piano.Clicked += Piano_Clicked;
                buttons.Children.Add(piano);

                var drumpads = new ZToggleButton();
                ZToggleButton.Group(GROUP_NAME, drumpads); 
                drumpads.SetXWidth(TOGGLEBUTTON_WIDTH);
                drumpads.SetXHeight(TOGGLEBUTTON_WIDTH);
                drumpads.BaseButton.Image = XamarinFormsHelper.ResourceImage("Images/Icons/drumpad.png");

                drumpads.Clicked += Drumpad_Clicked;
                buttons.Children.Add(drumpads);

                // Empty view that adds a 2-unit gap between the toggles and the edit button.
                var gap = new ContentView();
                gap.SetXWidth(2d); 
                buttons.Children.Add(gap);

                editSelectedInstrument = new ZButton();
                editSelectedInstrument.Clicked += EditSelectedInstrument_Clicked;
                editSelectedInstrument.Image = XamarinFormsHelper.ResourceImage("Images/Icons/mixerchannel_edit.png");
                editSelectedInstrument.SetXWidth(TOGGLEBUTTON_WIDTH);
                editSelectedInstrument.SetXHeight(TOGGLEBUTTON_WIDTH);
                buttons.Children.Add(editSelectedInstrument);
            }
        }

        void EditSelectedInstrument_Clicked(object sender, EventArgs e)
        {
            // Does nothing when no track is in use, so clicking with an empty track selection has
            // no effect.
            if (mApplication.Core.InstrumentAndEventAreaManagerWrapper.UseTrack != null)
            {
                mApplication.Core.ZSController.ShowAndSelectTrack(mApplication.Core.InstrumentAndEventAreaManagerWrapper.UseTrack);
            }
        }

        /// <summary>
        /// Runs from Initialize, after the constructor has filled the strip, so both pickers come
        /// after the edit button; they need mApplication, which the constructor does not have yet.
        /// </summary>
        private void AddComponentsLast()
        { 
            {
                PatternsList = new ZAdvancePicker(mApplication);
                PatternsList.Items.SetItemDisplayView<PatternListItem>();
                PatternsList.Title = "Pattern";
                PatternsList.HorizontalOptions = LayoutOptions.FillAndExpand;
                PatternsList.MinimumWidthRequest = this.XSize(200d);
                PatternsList.WidthRequest = this.XSize(200d);
                PatternsList.SelectedIndexChanged += PatternsList_SelectedIndexChanged;
                buttons.Children.Add(PatternsList);
            }
            {  
                SequenceList = new ZAdvancePicker(mApplication);
                SequenceList.Items.SetItemDisplayView<InstrumentListItem>();
                SequenceList.Title = "Instrument";
                SequenceList.MinimumWidthRequest = this.XSize(200d);
                SequenceList.WidthRequest = this.XSize(200d);
                SequenceList.HorizontalOptions = LayoutOptions.FillAndExpand;
                SequenceList.SelectedIndexChanged += SequenceList_SelectedIndexChanged;
                buttons.Children.Add(SequenceList);

            }
        }

        private void PatternsList_SelectedIndexChanged(object sender, EventArgs e)
        {
            // A null selection is ignored, leaving the core's selected pattern unchanged rather
            // than cleared.
            var pat = (Pattern)PatternsList.SelectedItem;
            if (pat != null)
            {
                mApplication.Core.ZSController.SelectedPattern = pat;
            }
        }

        private void SequenceList_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Same rule as the pattern picker: only a non-null track replaces the track in use.
            var inst = (Track)SequenceList.SelectedItem;
            if (inst != null)
            {
                mApplication.Core.InstrumentAndEventAreaManagerWrapper.UseTrack = inst;
            }
        }

        void Drumpad_Clicked(object sender, EventArgs e)
        {
            // These clicks use Controller, which exists only after Initialize.
            Controller.Room = DrumPatternRoom.DrumPad;
        }

        void Piano_Clicked(object sender, EventArgs e)
        {
            Controller.Room = DrumPatternRoom.Piano;
        }

        public void Initialize(IValraVoApplication application)
        {
            mApplication = application;
            AddComponentsLast();
            // The controller gets this view, so it must be built after the pickers exist; the host
            // registration follows, which lets the core call the On... methods below.
            Controller = new DrumPatternRollController(this, application);
            mApplication.Core.ZSController.HostApplication.DrumPatternRollInterface = this;

            ((MainPage)application.HostWindow).OnHamburgerMenuVisibilityChanged +=
                (showed) =>
                {
                    // Touch input on the display is turned off while the hamburger menu is showing
                    // and back on when it hides.
                    TouchManager.Instance.EnableListener(CurrentGraphicsHost, !showed);
                }; 
        }

        public void OnFocus()
        {
            CurrentGraphicsHost.Enable = true;
            mDisplay.IsVisible = true;

            // The window handlers are subscribed only while focused, so window events cannot
            // re-enable the display of an unfocused page.
            App.OnFirstWindowShow += ZWindow_OnFirstWindowShow;
            App.OnLastWindowHide += ZWindow_OnLastWindowHide;
        }

        public void OnUnfocus()
        {
            CurrentGraphicsHost.Enable = false;
            mDisplay.IsVisible = false;

            App.OnFirstWindowShow -= ZWindow_OnFirstWindowShow;
            App.OnLastWindowHide -= ZWindow_OnLastWindowHide;
        }

        /// <summary>
        /// When the first window opens over the page, the display stops taking input and hides; the
        /// handler below reverses this when the last window closes.
        /// </summary>
        private void ZWindow_OnFirstWindowShow()
        {
            CurrentGraphicsHost.Enable = false;
            mDisplay.IsVisible = false;
        }

        private void ZWindow_OnLastWindowHide()
        {
            CurrentGraphicsHost.Enable = true;
            mDisplay.IsVisible = true;
        }



        public void OnAddTrack(Track instrument)
        {
            // New tracks go to the top, so the picker lists tracks in reverse index order.
            SequenceList.Items.Insert(0, instrument);
        }

        public void OnRemoveTrack(Track instrument)
        {
            SequenceList.Items.Remove(instrument);
        }

        public void OnSelectTrack(Track instrument)
        {
            SequenceList.SelectedItem = instrument;
        }

        public void OnTrackIndexChanged(Track track, int newIndex)
        {
            SequenceList.Items.Remove(track);
            // The position counts from the end to keep that reverse order. With four tracks,
            // removal leaves three, and newIndex 0 gives position 3, the bottom; newIndex 3 gives
            // position 0, the top.
            SequenceList.Items.Insert(SequenceList.Items.Count - newIndex, track);
        }

        public void OnPatternSelected(Pattern pattern)
        {
            PatternsList.SelectedItem = pattern;
        }

        public void OnAddPattern(Pattern pattern)
        {
            PatternsList.Items.Insert(0, pattern);
        }

        public void OnRemovePattern(Pattern pattern)
        {
            PatternsList.Items.Remove(pattern);
        }

        public void OnPatternUpdated(Pattern pattern)
        {
            // Reassigns the current index to itself and leaves the items as they are; whatever the
            // picker does on that assignment is the whole reaction to an update.
            PatternsList.SelectedIndex = PatternsList.SelectedIndex;
        }

        public void OnPatternIndexChanged(Pattern pattern, int newIndex)
        {
            PatternsList.Items.Remove(pattern);
            // Same reverse-order placement as for tracks: after removal, Count minus newIndex is
            // the position.
            PatternsList.Items.Insert(PatternsList.Items.Count - newIndex, pattern);
        } 
    }
}
