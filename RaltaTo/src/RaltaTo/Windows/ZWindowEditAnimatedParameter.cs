/*
 * Chooses which events animate a parameter, using one list of all events and one of the events in
 * use, both on the same grid background. OnShown creates a WindowEditAnimatedParameterController
 * on the first showing and refreshes it with the passed state, which must be a
 * ShowEditParameterAnimationState. The On methods add, remove and clear rows in the two lists.
 * Picking an event in the all list asks the controller to add it, and picking one in the used list
 * asks the controller to remove it.
 */
using System.Collections.Generic;
using ValraVo;
using ValraVo.WindowsManager;
using SoundEngine3;
using SoundEngine3.SequenceContent;
using RaltaTo.Classes.Primitives;
using RaltaTo.Controls.Sub.ListItems;
using RaltaTo.Core.Utils;
using RaltaTo.Classes;
using ValraVo.WindowsManager.Windows;
using RaltaTo.Wrappers.Elements;
using Xamarin.Forms;
using SoundEngine3.AudioContent;

namespace RaltaTo.Windows
{
    class ZWindowEditAnimatedParameter : StackLayout, IWindowEditAnimatedParameter
    {
        IValraVoApplication mApplication;
        IWindowBase mWindow;
        internal IListBox AllEvents;
        internal IListBox UsedEvents;

        public WindowEditAnimatedParameterController Controller { get; private set; }
        
        public string Title
        {
            get
            {
                return "EditAnimatedParameter";
            }
        }
        public ZWindowEditAnimatedParameter()
        {
            // Windows gets image ListBoxes and other platforms get SimpleListBoxes. The rest of
            // the class uses both only through IListBox, but each must also be a View, since the
            // lines below cast it to set its colour and add it.
            if (Device.OS == TargetPlatform.Windows)
            {
                AllEvents = new ListBox(XamarinFormsHelper.ResourceImage("Images/Icons/icon_ham_create_animation.png"), "All events");
                UsedEvents = new ListBox(XamarinFormsHelper.ResourceImage("Images/Icons/icon_ham_create_animation.png"), "Used events");
            }
            else
            {
#pragma warning disable 618
                AllEvents = new SimpleListBox("All events");
                UsedEvents = new SimpleListBox("Used events");
#pragma warning restore 618
            }
            (AllEvents as View).BackgroundColor = GlobalColors.ZGlobalGridColor2;
            (UsedEvents as View).BackgroundColor = GlobalColors.ZGlobalGridColor2;
            Children.Add(AllEvents as View);
            Children.Add(UsedEvents as View);
        }
        #region Interface implementations
        #region IContentWindow
        public void Initialize(IValraVoApplication application, IWindowBase window)
        {
            mApplication = application;
            mWindow = window;
        }

        public void OnShown(object parameter)
        {
            ShowEditParameterAnimationState state = (ShowEditParameterAnimationState)parameter;
            // The controller is created lazily and kept, so later showings only refresh it. It
            // needs Initialize to have run first so that mApplication is set.
            if (Controller == null)
            {
                Controller = new WindowEditAnimatedParameterController(mApplication, this);
            }
            Controller.Refresh(state);
        }
        #endregion
        #endregion
        #region Events
        #region SoundDevices_SelectionChanged
        private void SoundDevices_SelectionChanged(object item)
        {
            if (item is string)
            {
                return;
            }
            SoundDevice selectedItem = (SoundDevice)item;
            mApplication.Core.ZSController.SetSoundDevice(selectedItem);
        }
        #endregion
        #region GlobalEvents_SelectionChanged
        private void GlobalEvents_SelectionChanged(object item)
        {
            // The item is the Event given as the row value in OnAddedGlobalEvent, and a null
            // selection is skipped.
            if (item != null)
            {
                Event selectedItem = (Event)(item);
                Controller.AddEvent(selectedItem);
            }
        }
        private void UsedEvents_SelectionChanged(object item)
        {
            // The item is the Event given as the row value in OnAddedUsedEvent, so selecting it
            // hands that same Event back for removal.
            if (item != null)
            {
                Event selectedItem = (Event)(item);
                Controller.RemoveEvent(selectedItem);
            }
        }
        #endregion
        #endregion
        public void OnClearAllEvents()
        {
            AllEvents.Clear();
            UsedEvents.Clear();
        }

        public void OnAddedGlobalEvent(Event @event)
        {
            StackLayout addedItem = CreateEventItem(@event, GlobalColors.LabelColor);
            AllEvents.Add(addedItem, @event, GlobalEvents_SelectionChanged);
        }

        public void OnAddedUsedEvent(Event @event)
        {
            StackLayout addedItem = CreateEventItem(@event, GlobalColors.OrangeTextColor);
            UsedEvents.Add(addedItem, @event, UsedEvents_SelectionChanged);
        }

        public void OnRemovedUsedEvent(Event @event)
        {
            // Removal goes by the Event value, which the add methods store as the row value
            // alongside the row view.
            UsedEvents.Remove(@event);
        }

        /// <summary>
        /// Builds a 60-high horizontal row with the animation icon and the text of the event's
        /// owner pattern. The colour tells the lists apart: the label colour for all events and
        /// orange for the ones in use.
        /// </summary>
        private static StackLayout CreateEventItem(Event @event, Color textColor)
        {
            StackLayout stackLayout = new StackLayout();
            stackLayout.HeightRequest = 60;
            stackLayout.Orientation = StackOrientation.Horizontal;
            Image img = new Image();
            img.Source = XamarinFormsHelper.ResourceImage("Images/Icons/icon_ham_create_animation.png");
            ZLabel lbl = new ZLabel();
            lbl.TextColor = textColor;
            lbl.Text = @event.OwnerPattern.ToString();
            stackLayout.Children.Add(img);
            stackLayout.Children.Add(lbl);
            return stackLayout;
        }
    }
}
