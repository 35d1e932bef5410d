/*
 * Builds the pattern overview screen as a two-column grid. A list of pattern groups spans both
 * rows on the left, the multitouch graphics display sits at the top right, and a fill button sits
 * below it. Initialize stores the application and registers this view with the host so the core
 * can report added and removed groups. Picking a group in the list sets the core's selected group.
 * The fill button fills the cycle area from the overview and then switches to the track area page.
 * Focus and app window events enable or hide the display in step.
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
using SharpDepend.Datatypes;
using ValraVo.PageControls;
using PrireNex_3;

namespace RaltaTo.Controls
{
    public class ZPatternOverview :
            Grid,
            IPatternOverviewInterface
    { 
        private IValraVoApplication mApplication;
        private SimpleListBox mPatternGroupsList;

        public IGraphicsDisplay CurrentGraphicsHost { get; private set; }
        private View viewHost;

        public string Name
        {
            get { return "PatternOverview"; }
        }

        public string Image
        {
            get { return "Images/Icons/menu_patternoverview.png"; }
        }
      
        public ZPatternOverview()
        {
            RowDefinitions.Add(new RowDefinition());
            RowDefinitions.Add(new RowDefinition() { Height = XExt.XSize(60d) });
            // Columns split the width 35 to 65; the list sits in column 0 by default and spans
            // both rows.
            ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(35, GridUnitType.Star) });
            ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(65, GridUnitType.Star) }); 

            mPatternGroupsList = new SimpleListBox("Pattern groups");
            mPatternGroupsList.SetValue(Grid.RowSpanProperty, 2);
            Children.Add(mPatternGroupsList);
             
            CurrentGraphicsHost = GraphicsDisplayManager.CreateGraphicsDisplay();
            GraphicsDisplayManager.AddMultitouch(CurrentGraphicsHost);
            viewHost = (View)CurrentGraphicsHost;
            viewHost.SetValue(Grid.ColumnProperty, 1);
            Children.Add(viewHost);

            var fillPatternsBtn = new ZButton()
            {
                Text = "Fill patterns to cycle area",
                ZBackgroundColor = GlobalColors.GreenButtonColor
            };
            fillPatternsBtn.Clicked += FillPatterns_Clicked;
            Children.Add(fillPatternsBtn);
            fillPatternsBtn.SetValue(Grid.RowProperty, 1);
            fillPatternsBtn.SetValue(Grid.ColumnProperty, 1);
        }

        private void FillPatterns_Clicked(object sender, EventArgs e)
        {
            // Fills first, then navigates, so the track area page opens with the patterns already
            // placed.
            mApplication.Core.ZSController.FillPlayingPatternsFromPatternOverview();
            mApplication.HostWindow.ShowPage<ITrackAreaInterface>();
        } 

        public void Initialize(IValraVoApplication application)
        {
            mApplication = application;
            mApplication.Core.ZSController.HostApplication.PatternOverviewInterface = this;

            ((MainPage)application.HostWindow).OnHamburgerMenuVisibilityChanged += 
                (showed) => 
                {
                    // Touch input on the display is off while the hamburger menu is showing.
                    TouchManager.Instance.EnableListener(CurrentGraphicsHost, !showed);
                };
        }

        public void OnFocus()
        {
            CurrentGraphicsHost.Enable = true;
            viewHost.IsVisible = true;

            // Subscribed only while focused, so window events reach the display only when this
            // page is active.
            App.OnFirstWindowShow += ZWindow_OnFirstWindowShow;
            App.OnLastWindowHide += ZWindow_OnLastWindowHide;
        }

        public void OnUnfocus()
        {
            CurrentGraphicsHost.Enable = false;
            viewHost.IsVisible = false;

            App.OnFirstWindowShow -= ZWindow_OnFirstWindowShow;
            App.OnLastWindowHide -= ZWindow_OnLastWindowHide;
        }
         
        private void ZWindow_OnFirstWindowShow()
        {
            CurrentGraphicsHost.Enable = false;
            viewHost.IsVisible = false;
        }

        private void ZWindow_OnLastWindowHide()
        {
            CurrentGraphicsHost.Enable = true;
            viewHost.IsVisible = true;
        }

        public void OnAddedPatternGroup(PatternGroup patternGroup)
        {
            // Each entry shows the group name and carries the group itself, which
            // SelectedPatternGroup receives when the entry is picked.
            mPatternGroupsList.Add(patternGroup.Name, patternGroup, SelectedPatternGroup);
        }

        public void OnRemovedPatternGroup(PatternGroup patternGroup)
        {
            mPatternGroupsList.Remove(patternGroup);
        }
         
        private void SelectedPatternGroup(object selected)
        {
            // Unlike the drum picker, there is no null check: anything that is not a PatternGroup
            // becomes null and is assigned as is.
            mApplication.Core.ZSController.SelectedPatterGroup = selected as PatternGroup;
        }
    }
}
