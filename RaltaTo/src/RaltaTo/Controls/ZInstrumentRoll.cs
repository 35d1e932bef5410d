/*
 * A Xamarin.Forms grid that serves as the instrument-roll screen: a black renderer area on top,
 * with a horizontally scrolling toolbar of tool, view, transport and picker controls below. The
 * constructor builds the renderer host and the buttons. Initialize must run before any handler,
 * because every handler reaches the sequencer through mApplication. Initialize also adds the Snap,
 * Pattern and Instrument pickers and registers this control as the host's instrument-roll
 * interface. From then on, the On* callbacks keep the pickers and button images in step with the
 * core, and the click and selection handlers push the user's choices back into it.
 */
using System;
using SharpDepend.Classes;
using Xamarin.Forms;
using SharpDepend;
using SharpDepend.Datatypes;
using static SharpDepend.Manager;
using ValraVo.ApplicationInterface;
using ValraVo.TrackArea;
using ValraVo.TrackArea.Events;
using ValraVo;
using System.Collections.Generic;
using SoundEngine3.SequenceContent;
using ValraVo.Commands.BuiltInCommands;
using ValraVo.Sequencer;
using ValraVo.Commands;
using RaltaTo.Classes;
using Primitives = RaltaTo.Classes.Primitives;
using PrireNex_3;

namespace RaltaTo.Controls
{
	class ZInstrumentRoll : Xamarin.Forms.Grid, IInstrumentRollInterface
	{
		/// <summary>
		/// Sentinel meaning "no tool saved by a press-and-hold"; the cast gives a value outside the
		/// normal tool buttons.
		/// </summary>
		const ToolButton InvalidTool = (ToolButton)(-1);

		private const string GROUP_NAME = "InstrumentRoll";
		private const double TOGGLEBUTTON_WIDTH = 65;
		private const double BUTTON_WIDTH = 53;

		private ValraVo.IValraVoApplication mApplication;

		private Primitives.ZButton editEvents;
		private Primitives.ZButton Play;
		private Primitives.ZButton Stop;
		private Primitives.ZButton QuickRecord;

		/// <summary>
		/// Tool that was active before a tool button was pressed down, kept so it can be restored
		/// on release; InvalidTool when nothing is held.
		/// </summary>
		ToolButton mFastTool = InvalidTool;

		Xamarin.Forms.ImageSource mImagePlay = XamarinFormsHelper.ResourceImage("Images/Icons/musicmenu_play.png");
		Xamarin.Forms.ImageSource mImagePause = XamarinFormsHelper.ResourceImage("Images/Icons/musicmenu_pause.png");

		Xamarin.Forms.ImageSource mImageRecord = XamarinFormsHelper.ResourceImage("Images/Icons/musicmenu_record_2.png");
		Xamarin.Forms.ImageSource mImageRecordOff = XamarinFormsHelper.ResourceImage("Images/Icons/musicmenu_record_1.png");

		internal Xamarin.Forms.StackLayout buttons;
		internal Primitives.ZAdvancePicker PatternsList;
		internal Primitives.ZAdvancePicker SnapVariable;
		internal Primitives.ZAdvancePicker SequenceList;
		internal Xamarin.Forms.Grid RendererPlaceholder;

		bool mEditEventsPressed = false;

		public ZInstrumentRoll()
		{
			// Row 0 takes all remaining height for the renderer; row 1 is a fixed, scaled strip
			// for the toolbar, which Initialize adds later.
			RowDefinitions.Add(new RowDefinition { Height = new GridLength(100, GridUnitType.Star) });
			RowDefinitions.Add(new RowDefinition { Height = new GridLength(XExt.XSize(60), GridUnitType.Absolute) });

			RendererPlaceholder = new Xamarin.Forms.Grid();
			RendererPlaceholder.BackgroundColor = Xamarin.Forms.Color.Black;
			RendererPlaceholder.HorizontalOptions = LayoutOptions.FillAndExpand;
			RendererPlaceholder.VerticalOptions = LayoutOptions.FillAndExpand;

			Children.Add(RendererPlaceholder);

			CurrentGraphicsHost = GraphicsDisplayManager.CreateGraphicsDisplay();
			// The display stays disabled until OnFocus, so it does nothing while the screen is not
			// the active one.
			CurrentGraphicsHost.Enable = false;

			GraphicsDisplayManager.AddMultitouch(CurrentGraphicsHost);

			RendererPlaceholder.Children.Add((View)CurrentGraphicsHost);

			buttons = new Xamarin.Forms.StackLayout();
			buttons.HeightRequest = XExt.XSize(64);
			buttons.Orientation = Xamarin.Forms.StackOrientation.Horizontal;


			var PanButton = new Primitives.ZToggleButton();
			// All four tool toggles join the same group, so only one of them appears checked at a
			// time.
			Primitives.ZToggleButton.Group(GROUP_NAME, PanButton);
			PanButton.SetXWidth(TOGGLEBUTTON_WIDTH).SetXHeight(TOGGLEBUTTON_WIDTH);
			PanButton.BaseButton.Image = XamarinFormsHelper.ResourceImage("Images/Icons/move2.png");
			PanButton.TouchDown += Pan_TouchDown;
			// All four tool toggles share one touch-up handler, because restoring the saved tool
			// does not depend on which button was held.
			PanButton.TouchUp += Pan_Selector_Pen_Erase_TouchUp;
			PanButton.Clicked += Pan_Clicked;
			buttons.Children.Add(PanButton);

			var CursorButton = new Primitives.ZToggleButton();
			Primitives.ZToggleButton.Group(GROUP_NAME, CursorButton);
			CursorButton.SetXWidth(TOGGLEBUTTON_WIDTH);
			CursorButton.BaseButton.Image = XamarinFormsHelper.ResourceImage("Images/Icons/icon_select.png");
			CursorButton.TouchDown += Selector_TouchDown;
			CursorButton.TouchUp += Pan_Selector_Pen_Erase_TouchUp;
			CursorButton.Clicked += Selector_Clicked;
			buttons.Children.Add(CursorButton);

			var PenButton = new Primitives.ZToggleButton();
			Primitives.ZToggleButton.Group(GROUP_NAME, PenButton);
			PenButton.SetXWidth(TOGGLEBUTTON_WIDTH);
			PenButton.BaseButton.Image = XamarinFormsHelper.ResourceImage("Images/Icons/pen.png");
			PenButton.TouchDown += Pen_TouchDown;
			PenButton.TouchUp += Pan_Selector_Pen_Erase_TouchUp;
			PenButton.Clicked += pen_Clicked;
			buttons.Children.Add(PenButton);

			var EraseButton = new Primitives.ZToggleButton();
			Primitives.ZToggleButton.Group(GROUP_NAME, EraseButton);
			EraseButton.SetXWidth(TOGGLEBUTTON_WIDTH);
			EraseButton.BaseButton.Image = XamarinFormsHelper.ResourceImage("Images/Icons/delete.png");
			EraseButton.TouchDown += Erase_TouchDown;
			EraseButton.TouchUp += Pan_Selector_Pen_Erase_TouchUp;
			EraseButton.Clicked += erase_Clicked;
			buttons.Children.Add(EraseButton);

			Xamarin.Forms.View spacer = new ContentView();
			spacer.SetXWidth(2);
			buttons.Children.Add(spacer);


			var FillScreen = new Primitives.ZButton();
			FillScreen.SetXWidth(BUTTON_WIDTH).SetXHeight(BUTTON_WIDTH);
			FillScreen.Image = XamarinFormsHelper.ResourceImage("Images/Icons/icon_fillscreen.png");
			FillScreen.Clicked += FillScreen_Clicked;
			buttons.Children.Add(FillScreen);
			
			editEvents = new Primitives.ZButton();
			editEvents.SetXWidth(TOGGLEBUTTON_WIDTH);
			editEvents.Image = XamarinFormsHelper.ResourceImage("Images/Icons/icon_ham_create_animation.png");
			editEvents.Clicked += EditEvents_Clicked;
			buttons.Children.Add(editEvents);

			Xamarin.Forms.View spacer2 = new ContentView();
			spacer2.SetXWidth(2);
			buttons.Children.Add(spacer2);

			Play = new Primitives.ZButton();
			Play.SetXWidth(BUTTON_WIDTH).SetXHeight(BUTTON_WIDTH);
			Play.Image = mImagePlay;
			Play.Clicked += Play_Clicked;
			buttons.Children.Add(Play);

			Stop = new Primitives.ZButton();
			Stop.SetXWidth(BUTTON_WIDTH).SetXHeight(BUTTON_WIDTH);
			Stop.Image = XamarinFormsHelper.ResourceImage("Images/Icons/musicmenu_stop.png");
			Stop.Clicked += Stop_Clicked;
			buttons.Children.Add(Stop);

			QuickRecord = new Primitives.ZButton();
			QuickRecord.SetXWidth(BUTTON_WIDTH).SetXHeight(BUTTON_WIDTH);
			QuickRecord.Image = mImageRecordOff;
			QuickRecord.Clicked += QuickRecord_Clicked;
			buttons.Children.Add(QuickRecord);
		}

		/// <summary>
		/// Toggles between QuickRecord and Pan and swaps the button image to match;
		/// OnQuickRecordButtonStateChanged may overwrite that image later.
		/// </summary>
		private void QuickRecord_Clicked(object sender, EventArgs e)
		{
			if (mApplication.Core.InstrumentAndEventAreaManagerWrapper.Tool == ToolButton.QuickRecord)
			{
				mApplication.Core.InstrumentAndEventAreaManagerWrapper.Tool = ToolButton.Pan;
				QuickRecord.Image = mImageRecordOff;
			}
			else
			{
				mApplication.Core.InstrumentAndEventAreaManagerWrapper.Tool = ToolButton.QuickRecord;
				QuickRecord.Image = mImageRecord;
			}
		}

		private void EditEvents_Clicked(object sender, EventArgs e)
		{
			var button = (Primitives.ZButton)sender;
			// The button keeps no visual state of its own here; the flag alternates on each click
			// and the core is told the new value, while OnEventAreaVisible colours the button.
			mEditEventsPressed = !mEditEventsPressed;

			mApplication.Core.EditEventParameterEdit(mEditEventsPressed);
		}

		/// <summary>
		/// Called from Initialize rather than the constructor because each picker needs
		/// mApplication, and XSize is given this control for scaling. The pickers go after the
		/// constructor's buttons, so they sit at the right end of the toolbar.
		/// </summary>
		private void AddComponentsLast()
		{
			SnapVariable = new Primitives.ZAdvancePicker(mApplication);
			SnapVariable.Title = "Snap";
			SnapVariable.MinimumWidthRequest = XExt.XSize(this, 200);
			SnapVariable.WidthRequest = XExt.XSize(this, 200);
			SnapVariable.HorizontalOptions = LayoutOptions.FillAndExpand;

			SnapVariable.SelectedIndexChanged += SnapVariable_SelectionChanged;
			buttons.Children.Add(SnapVariable);

			PatternsList = new Primitives.ZAdvancePicker(mApplication);
			PatternsList.Items.SetItemDisplayView<Controls.Sub.ListItems.PatternListItem>();
			PatternsList.Title = "Pattern";
			PatternsList.MinimumWidthRequest = XExt.XSize(this, 200);
			PatternsList.WidthRequest = XExt.XSize(this, 200);
			PatternsList.HorizontalOptions = LayoutOptions.FillAndExpand;

			PatternsList.SelectedIndexChanged += Patterns_SelectedIndexChanged;
			buttons.Children.Add(PatternsList);

			SequenceList = new Primitives.ZAdvancePicker(mApplication);
			SequenceList.Items.SetItemDisplayView<Controls.Sub.ListItems.InstrumentListItem>();
			SequenceList.Title = "Instrument";
			SequenceList.MinimumWidthRequest = XExt.XSize(this, 200);
			SequenceList.WidthRequest = XExt.XSize(this, 200);
			SequenceList.HorizontalOptions = LayoutOptions.FillAndExpand;

			SequenceList.SelectedIndexChanged += SequenceList_SelectedIndexChanged;
			buttons.Children.Add(SequenceList);

			var scrollView = new Xamarin.Forms.ScrollView();
			scrollView.Orientation = ScrollOrientation.Horizontal;
			scrollView.Content = buttons;

			// The toolbar only appears once it is wrapped in the scroll view and placed in row 1,
			// so until Initialize runs the grid shows just the renderer.
			Xamarin.Forms.Grid.SetRow(scrollView, 1);

			Children.Add(scrollView);

			// "All" is added first so it stays at index 0; OnAddTrack inserts tracks after it, and
			// SequenceList_SelectedIndexChanged maps it to no track.
			SequenceList.Items.Add("All");
		}

		/// <summary>
		/// Sets the tool only on the first touch-down of a hold. A second button pressed during the
		/// hold cannot overwrite the saved tool, so the release restores the tool from before the
		/// first press.
		/// </summary>
		void SetFastTool(ToolButton fastTool)
		{
			if (mFastTool == InvalidTool)
			{
				mFastTool = mApplication.Core.InstrumentAndEventAreaManagerWrapper.Tool;
				mApplication.Core.InstrumentAndEventAreaManagerWrapper.Tool = fastTool;
			}
		}

		void Pan_TouchDown(object sender, EventArgs e)
		{
			SetFastTool(ToolButton.Pan);
		}

		void Selector_TouchDown(object sender, EventArgs e)
		{
			SetFastTool(ToolButton.Selector);
		}

		void Pen_TouchDown(object sender, EventArgs e)
		{
			SetFastTool(ToolButton.Pen);
		}

		void Erase_TouchDown(object sender, EventArgs e)
		{
			SetFastTool(ToolButton.Erase);
		}


		void Pan_Selector_Pen_Erase_TouchUp(object sender, EventArgs e)
		{
			// Restores the saved tool and clears the slot, so the next touch-down can save again.
			mApplication.Core.InstrumentAndEventAreaManagerWrapper.Tool = mFastTool;
			mFastTool = InvalidTool;
		}


		void Play_Clicked(object sender, EventArgs e)
		{
			mApplication.Core.ZSController.PermanentPlaySelectedPattern();
		}

		void Stop_Clicked(object sender, EventArgs e)
		{
			mApplication.Core.ZSController.PermanentStopSelectedPattern();
		}

		void FillScreen_Clicked(object sender, EventArgs e)
		{
			mApplication.Core.InstrumentAndEventAreaManagerWrapper.AnimateCameraToToggleFillObjects();
		}

		void Patterns_SelectedIndexChanged(object sender, EventArgs e)
		{
			// The cast succeeds on null, and a null selection leaves the controller's pattern
			// unchanged.
			var p = (SoundEngine3.SequenceContent.Pattern)PatternsList.SelectedItem;

			if (p != null)
			{
				mApplication.Core.ZSController.SelectedPattern = p;
			}
		}

		void CurrentGraphicsHost_PointUp(ref SharpDepend.Datatypes.TouchLocation location, int id, int touchCount)
		{
			mApplication.Core.TrackAreaManager.TouchEnabled = true;
		}

		void PatternsList_Focused(object sender, FocusEventArgs e)
		{
			mApplication.Core.TrackAreaManager.TouchEnabled = false;
		}

		public void OnBeatSnapAdded(Snap snap)
		{
			SnapVariable.Items.Add(snap);
		}

		public void OnBeatSnapSelected(Snap snap)
		{
			SnapVariable.SelectedItem = snap;
		}

		void SnapVariable_SelectionChanged(object sender, EventArgs e)
		{
			// A null selection, for example while the list is being filled, leaves CurrentSnap
			// unchanged.
			var snap = (ValraVo.Sequencer.Snap)SnapVariable.SelectedItem;

			if (snap != null)
			{
				mApplication.Core.InstrumentAndEventAreaManagerWrapper.CurrentSnap = snap;
			}
		}

		void SequenceList_SelectedIndexChanged(object sender, EventArgs e)
		{
			var pick = sender as Primitives.ZAdvancePicker;

			if (pick.SelectedItem != null)
			{
				// Any non-Track entry, which here is the "All" string, sets UseTrack to null
				// instead of a specific track.
				if (pick.SelectedItem is Track)
				{
					var instr = (Track)pick.SelectedItem;
					mApplication.Core.InstrumentAndEventAreaManagerWrapper.UseTrack = instr;
				}
				else
				{
					mApplication.Core.InstrumentAndEventAreaManagerWrapper.UseTrack = null;
				}
			}
		}

		void Pan_Clicked(object sender, EventArgs e)
		{
			// Clicked also fires when a toggle is unchecked, so the tool changes only when the
			// button ends up checked.
			if ((sender as Primitives.ZToggleButton).IsChecked)
				mApplication.Core.InstrumentAndEventAreaManagerWrapper.Tool = ToolButton.Pan;
		}

		void Selector_Clicked(object sender, EventArgs e)
		{
			if ((sender as Primitives.ZToggleButton).IsChecked)
				mApplication.Core.InstrumentAndEventAreaManagerWrapper.Tool = ToolButton.Selector;
		}

		void pen_Clicked(object sender, EventArgs e)
		{
			if ((sender as Primitives.ZToggleButton).IsChecked)
				mApplication.Core.InstrumentAndEventAreaManagerWrapper.Tool = ToolButton.Pen;
		}

		void erase_Clicked(object sender, EventArgs e)
		{
			if ((sender as Primitives.ZToggleButton).IsChecked)
				mApplication.Core.InstrumentAndEventAreaManagerWrapper.Tool = ToolButton.Erase;
		}

		public void OnMouseCursorChange(MouseCursor cursor)
		{
		}

		public SharpDepend.IGraphicsDisplay CurrentGraphicsHost { get; private set; }

		public string Name { get { return GROUP_NAME; } }
		public string Image { get { return "Images/Icons/menu_instrumentarea.png"; } }

		public void Initialize(IValraVoApplication application)
		{
			mApplication = application;

			AddComponentsLast();

			// Registration happens after AddComponentsLast, so callbacks such as OnBeatSnapAdded
			// or OnAddTrack find the pickers already created.
			mApplication.Core.ZSController.HostApplication.InstrumentRollInterface = this;

			(application.HostWindow as MainPage).OnHamburgerMenuVisibilityChanged += (showed) =>
			{
				// Touch input on the renderer is turned off while the hamburger menu is shown and
				// back on when it hides.
				TouchManager.Instance.EnableListener((ITouchListener)CurrentGraphicsHost, !showed);
			};
		}

		public void OnFocus()
		{
			CurrentGraphicsHost.Enable = true;
			RendererPlaceholder.IsVisible = true;

			// The window events are subscribed only while this screen has focus; OnUnfocus removes
			// them, so calls must alternate or a handler is added twice.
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
		/// While another window is shown over the app, the renderer is hidden and disabled;
		/// ZWindow_OnLastWindowHide reverses this when the last window closes.
		/// </summary>
		private void ZWindow_OnFirstWindowShow()
		{
			CurrentGraphicsHost.Enable = false;
			RendererPlaceholder.IsVisible = false;
		}

		private void ZWindow_OnLastWindowHide()
		{
			CurrentGraphicsHost.Enable = true;
			RendererPlaceholder.IsVisible = true;
		}

		public void OnAddTrack(Track instrument)
		{
			// Index 1 keeps "All" at the top and lists the newest track first, so the list runs in
			// the reverse of the core's track order.
			SequenceList.Items.Insert(1, instrument);
		}

		public void OnRemoveTrack(Track instrument)
		{
			SequenceList.Items.Remove(instrument);
		}

		public void OnSelectTrack(Track instrument)
		{
			SequenceList.SelectedItem = instrument;
		}

		public void OnTrackIndexChanged(Track instrument, int newIndex)
		{
			SequenceList.Items.Remove(instrument);
			// The position is counted from the end to match that reversed order. Example: "All",
			// T2, T1 with T1 moved to index 1: removal leaves a count of 2, so T1 is inserted at 2
			// − 1 = 1, giving "All", T1, T2.
			SequenceList.Items.Insert(SequenceList.Items.Count - newIndex, instrument);
		}

		public void OnAddPattern(Pattern pattern)
		{
			// Newest pattern goes first, so the list is in reverse order of the core's pattern
			// indices.
			PatternsList.Items.Insert(0, pattern);
		}

		public void OnPatternUpdated(Pattern pattern)
		{
			// Assigns the current index back to itself; the pattern argument is not read.
			PatternsList.SelectedIndex = PatternsList.SelectedIndex;
		}

		public void OnRemovePattern(Pattern pattern)
		{
			PatternsList.Items.Remove(pattern);
		}

		public void OnPatternSelected(Pattern pattern)
		{
			// The static pattern is set before the picker selection so instrument list items read
			// the new pattern.
			Controls.Sub.ListItems.InstrumentListItem.SelectedPattern = pattern;
			PatternsList.SelectedItem = pattern;
		}

		public void OnPatternIndexChanged(Pattern pattern, int newIndex)
		{
			PatternsList.Items.Remove(pattern);
			// Same end-relative mapping as OnTrackIndexChanged, without an "All" entry. Example:
			// three patterns, one moved to index 0: removal leaves a count of 2, so it is inserted
			// at 2 and ends up last.
			PatternsList.Items.Insert(PatternsList.Items.Count - newIndex, pattern);
		}

		/// <summary>
		/// Only Playing shows the pause image; every other status shows play.
		/// </summary>
		public void OnPermanentPatternPlay(PermanentPatternStatus playing)
		{
			switch (playing)
			{
				case PermanentPatternStatus.Playing:
					Play.Image = mImagePause;
					break;
				default:
					Play.Image = mImagePlay;
					break;
			}
		}

		public void OnEventAreaVisible(bool visible)
		{
			if (visible)
			{
				// The pressed colour shows that the event area is open, whichever way it was
				// opened.
				editEvents.ZBackgroundColor = GlobalColors.PressedButtonColor;
			}
			else
			{
				editEvents.ZBackgroundColor = GlobalColors.ButtonColor;
			}
		}

		/// <summary>
		/// Standby shows the recording image and Recording the off image, the opposite of the images
		/// set in QuickRecord_Clicked.
		/// </summary>
		public void OnQuickRecordButtonStateChanged(QickRecordButtonState state)
		{
			switch (state)
			{
				case QickRecordButtonState.Standby:
					QuickRecord.IsEnabled = true;
					QuickRecord.Image = mImageRecord;
					break;

				case QickRecordButtonState.Recording:
					QuickRecord.IsEnabled = true;
					QuickRecord.Image = mImageRecordOff;
					break;

				// Disabled still shows the off image, so only Standby shows the recording image.
				case QickRecordButtonState.DisabledAndStandby:
					QuickRecord.IsEnabled = false;
					QuickRecord.Image = mImageRecordOff;
					break;
			}
		}

		public void OnAutoSnapToGridChanged(bool isChecked)
		{
		}
	}
}
