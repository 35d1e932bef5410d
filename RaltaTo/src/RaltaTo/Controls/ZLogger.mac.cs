/*
 * Log viewer page that keeps one button and one text label per log category, both created the
 * first time that category is logged. CommonLog does all its work on the main thread, so
 * mCategoryButtons and the controls are only touched there. Every category label sits in the same
 * console grid cell; clicking a category button hides all labels and shows only its own. The
 * switch both reflects and sets the core logger's Enable flag.
 */
using System;
using Xamarin.Forms;
using static SharpDepend.Manager;
using ValraVo.ApplicationInterface;
using ValraVo;
using System.Collections.Generic;
using ValraVo.Network.Chat;

namespace RaltaTo.Controls
{
    class ZLogger : ScrollView, ILoggerInterface
    {  
        private IValraVoApplication mApplication = null;
        private Grid console;
        private StackLayout buttons;
        /// <summary>
        /// Maps a category name to its button and label; entries are never removed once created.
        /// </summary>
        private Dictionary<string, TabContainer> mCategoryButtons = new Dictionary<string, TabContainer>();
        private Switch onOff = null;

        public ZLogger()
        {
            StackLayout backLayout = new StackLayout()
            {
                Orientation = StackOrientation.Vertical,
            };

            onOff = new Switch();
            onOff.Toggled += onOff_Toggled;
            backLayout.Children.Add(onOff);

            buttons = new StackLayout();
            backLayout.Children.Add(buttons);

            console = new Grid()
            {
                VerticalOptions = new LayoutOptions(LayoutAlignment.Fill, true),
                HorizontalOptions = new LayoutOptions(LayoutAlignment.Fill, true)
            };
            backLayout.Children.Add(console);

            Content = backLayout;
        }

        void onOff_Toggled(object sender, ToggledEventArgs e)
        {
            // Reads mApplication, so toggling only has an effect after Initialize.
            mApplication.Core.Logger.Enable = e.Value;
        }

        public string Name
        {
            get { return "Logger"; }
        }

        public string Image
        {
            get { return "Images/Icons/menu_logger.png"; }
        }

        public void Initialize(ValraVo.IValraVoApplication application)
        {
            mApplication = application;
            mApplication.Core.ZSController.HostApplication.LoggerInterface = this;
            // Set after mApplication is assigned, because a change of IsToggled raises Toggled,
            // whose handler uses mApplication.
            onOff.IsToggled = mApplication.Core.Logger.Enable;
        }

        public void OnFocus()
        {

        }

        public void OnUnfocus()
        {

        }

        private class TabContainer
        {
            public Button CategoryButton;
            public Label Logs;
        }

        public void CommonLog(string category, LogState state, string log)
        {
            Device.BeginInvokeOnMainThread(new Action(() =>
               {
				   TabContainer tabContainer = null;
				   // Check if we have category or create it
				   if (!mCategoryButtons.ContainsKey(category))
				   {
					   tabContainer = new TabContainer();
					   // Create new tab button
					   tabContainer.CategoryButton = new Button();
					   buttons.Children.Add(tabContainer.CategoryButton);
					   // The button carries its own container as CommandParameter, so the click
					   // handler reaches the matching label without a dictionary lookup.
					   tabContainer.CategoryButton.CommandParameter = tabContainer;
					   tabContainer.CategoryButton.Text = category;
					   tabContainer.CategoryButton.Clicked += CategoryButton_Clicked;
					   // Create new console tab
					   tabContainer.Logs = new Label();
					   console.Children.Add(tabContainer.Logs);
					   // Save the category
					   mCategoryButtons.Add(category, tabContainer);
				   }

				   // Append the log
				   tabContainer = mCategoryButtons[category];
				   // Append adds log to the end with no separator, Clear empties the label and
				   // ignores log, and Set replaces the text with log.
				   switch (state)
				   {
                       case LogState.Append: tabContainer.Logs.Text += log; break;
                       case LogState.Clear: tabContainer.Logs.Text = String.Empty; break;
                       case LogState.Set: tabContainer.Logs.Text = log; break;
                   }
			   })); 
        }

		void CategoryButton_Clicked(object sender, EventArgs e)
		{
			// Make all logs invisible
			foreach (var item in mCategoryButtons)
			{
				item.Value.Logs.IsVisible = false;
			}
			// make up current logs
			((sender as Button).CommandParameter as TabContainer).Logs.IsVisible = true;
		}
    }
}
