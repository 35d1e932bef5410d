/*
 * Shows one pattern as a list row, with its name on the left and, stacked in the second column,
 * instrument and note counts and a summary of its parameter events. The constructor lays out a
 * three-row, two-column grid, UpdateLayout fills the text from the Pattern, and OnSelected turns
 * every label black while selected and restores the default colours otherwise.
 */
using SharpDepend.Utils;
using SoundEngine3.SequenceContent;
using Xamarin.Forms;
using RaltaTo.Classes;
using RaltaTo.Classes.Primitives;

namespace RaltaTo.Controls.Sub.ListItems
{
	class PatternListItem : Grid, IListboxItem
	{
		private ZLabel mHeader;
		private ZLabel mInstruments;
		private ZLabel mNotes;
		private ZLabel mEvents;

		public Pattern Pattern { get; private set; }

		public PatternListItem(Pattern pattern)
			: base()
		{
			Pattern = pattern;
			Padding = 2;

			BoxView hoverWidget = new BoxView();
			hoverWidget.BackgroundColor = new Color(0.2, 0.2, 0.2, 0.3);
			SetRowSpan(hoverWidget, 3);
			SetColumnSpan(hoverWidget, 2);
			Children.Add(hoverWidget);

			if (Device.OS == TargetPlatform.WinPhone)
			{
				this.SetXHeight(80);
			}
			else
			{
				this.SetXHeight(60);
			}

			ColumnDefinitions.Add(new ColumnDefinition());
			ColumnDefinitions.Add(new ColumnDefinition());
			RowDefinitions.Add(new RowDefinition());
			RowDefinitions.Add(new RowDefinition());
			RowDefinitions.Add(new RowDefinition());

			mHeader = new ZLabel();
			mHeader.TextColor = GlobalColors.LabelColor;
			mHeader.LineBreakMode = LineBreakMode.NoWrap;
			// The header spans all three rows, while each detail label takes one row of column 1.
			SetRowSpan(mHeader, 3);
			Children.Add(mHeader);

			mInstruments = new ZLabel();
			mInstruments.TextColor = GlobalColors.DetailTextColor;
			SetColumn(mInstruments, 1);
			Children.Add(mInstruments);

			mNotes = new ZLabel();
			mNotes.LineBreakMode = LineBreakMode.NoWrap;
			mNotes.TextColor = GlobalColors.DetailTextColor;
			SetColumn(mNotes, 1);
			SetRow(mNotes, 1);
			Children.Add(mNotes);


			mEvents = new ZLabel();
			mEvents.LineBreakMode = LineBreakMode.NoWrap;
			mEvents.TextColor = GlobalColors.OrangeTextColor;
			SetColumn(mEvents, 1);
			SetRow(mEvents, 2);
			Children.Add(mEvents);

			this.SetXHeight(70);
			mHeader.AutoSizeScale = 0.8;
			mHeader.AutoSize = true;
			mInstruments.AutoSizeScale = 1.2;
			mInstruments.AutoSize = true;
			mNotes.AutoSizeScale = 1.2;
			mNotes.AutoSize = true;
			mEvents.AutoSizeScale = 1.2;
			mEvents.AutoSize = true;
		}

		public void OnSelected(bool selected)
		{
			if (selected)
			{
				mInstruments.TextColor = Color.Black;
				mNotes.TextColor = Color.Black;
				mEvents.TextColor = Color.Black;
				mHeader.TextColor = Color.Black;
			}
			else
			{
				mInstruments.TextColor = GlobalColors.DetailTextColor;
				mNotes.TextColor = GlobalColors.DetailTextColor;
				mEvents.TextColor = GlobalColors.OrangeTextColor;
				mHeader.TextColor = GlobalColors.LabelColor;
			}
		}

		public void UpdateLayout()
		{
			// Reads Pattern without a null check, so it relies on the pattern given to the
			// constructor.
			mHeader.Text = Pattern.Name;

			// The instrument and note counts are shown together or not at all, so a pattern with
			// instruments but no notes shows neither.
			if (Pattern.InstrumentsUsed > 0 && Pattern.NoteCount > 0)
			{
				mInstruments.Text = Math.ToStringFast(Pattern.InstrumentsUsed) + " instruments";
				mNotes.Text = Math.ToStringFast(Pattern.NoteCount) + " notes";
			}
			else
			{
				mInstruments.Text = string.Empty;
				mNotes.Text = string.Empty;
			}

			// With several events, the text gives the event count and TotalAnimatedParameters, as
			// in "3 events for 7". A single event gives its own parameter count, as in "One event
			// for 4 parameters", and no events leaves the label empty.
			if (Pattern.Events.Count > 1)
			{
				mEvents.Text = Math.ToStringFast(Pattern.Events.Count) + " events for " + Math.ToStringFast(Pattern.TotalAnimatedParameters);
			}
			else if (Pattern.Events.Count == 1)
			{
				mEvents.Text = "One event for " + Math.ToStringFast(Pattern.Events[0].Parameters.Count) + " parameters";
			}
			else
			{
				mEvents.Text = string.Empty;
			}


		}


	}
}
