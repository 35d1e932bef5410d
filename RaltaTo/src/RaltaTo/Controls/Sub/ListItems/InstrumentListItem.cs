/*
 * Shows one track as a list row: the track name as a header, and in the second column counts of
 * the notes and parameters that the track uses in the pattern held in the shared SelectedPattern.
 * The constructor builds the grid, UpdateLayout refills the text, and OnSelected switches the
 * label colours between black and their defaults.
 */
using SharpDepend.Utils;
using SoundEngine3.SequenceContent;
using Xamarin.Forms;
using RaltaTo.Classes;
using RaltaTo.Classes.Primitives;

namespace RaltaTo.Controls.Sub.ListItems
{
	class InstrumentListItem : Grid, IListboxItem
	{
		private ZLabel mHeader;
		private ZLabel mNotes;
		private ZLabel mEvents;

		public Track Track { get; private set; }

		/// <summary>
		/// Shared by every instance, so setting it once and then calling UpdateLayout on each item
		/// makes all rows count against the same pattern; null leaves both count labels empty.
		/// </summary>
		public static Pattern SelectedPattern { get; set; }

		/// <summary>
		/// Builds a row with fixed header text and no Track, so a later UpdateLayout keeps this
		/// text and only clears the count labels.
		/// </summary>
		public InstrumentListItem(string text)
		{
			InitializeComponents();
			mHeader.Text = text;
		}

		public InstrumentListItem(Track track)
			: base()
		{
			// Track is assigned before the labels exist, and the header stays empty until
			// UpdateLayout copies Track.Name into it.
			Track = track;
			InitializeComponents();
		}

		private void InitializeComponents()
		{
			Padding = 2;

			BoxView hoverWidget = new BoxView();
			hoverWidget.BackgroundColor = new Color(0.2, 0.2, 0.2, 0.3);
			SetRowSpan(hoverWidget, 3);
			SetColumnSpan(hoverWidget, 2);
			Children.Add(hoverWidget);

			ColumnDefinitions.Add(new ColumnDefinition());
			ColumnDefinitions.Add(new ColumnDefinition());
			RowDefinitions.Add(new RowDefinition());
			RowDefinitions.Add(new RowDefinition());

			mHeader = new ZLabel();
			mHeader.TextColor = GlobalColors.LabelColor;
			mHeader.LineBreakMode = LineBreakMode.NoWrap;
			SetRowSpan(mHeader, 3);
			Children.Add(mHeader);

			mNotes = new ZLabel();
			mNotes.LineBreakMode = LineBreakMode.NoWrap;
			mNotes.TextColor = GlobalColors.DetailTextColor;
			SetColumn(mNotes, 1);
			Children.Add(mNotes);

			mEvents = new ZLabel();
			mEvents.LineBreakMode = LineBreakMode.NoWrap;
			mEvents.TextColor = GlobalColors.OrangeTextColor;
			SetColumn(mEvents, 1);
			SetRow(mEvents, 1);
			Children.Add(mEvents);

			this.SetXHeight(70);
			mHeader.AutoSizeScale = 0.8;
			mHeader.AutoSize = true;
			mNotes.AutoSizeScale = 1.2;
			mNotes.AutoSize = true;
			mEvents.AutoSizeScale = 1.2;
			mEvents.AutoSize = true;
		}

		public void OnSelected(bool selected)
		{
			if (selected)
			{
				mNotes.TextColor = Color.Black;
				mEvents.TextColor = Color.Black;
				mHeader.TextColor = Color.Black;
			}
			else
			{
				mNotes.TextColor = GlobalColors.DetailTextColor;
				mEvents.TextColor = GlobalColors.OrangeTextColor;
				mHeader.TextColor = GlobalColors.LabelColor;
			}
		}

		public void UpdateLayout()
		{
			// These flags record which labels received a count, so the others are blanked below; a
			// zero count, a null Track or a null SelectedPattern all end with empty text rather
			// than numbers left over from an earlier call.
			bool noteUsed = false;
			bool eventUsed = false;

			if (Track != null)
			{
				mHeader.Text = Track.Name;
				Pattern p = SelectedPattern;

				if (p != null)
				{
					int notesUsed = p.GetUsedNotesFromInstrument(Track);

					if (notesUsed > 0)
					{
						mNotes.Text = Math.ToStringFast(notesUsed) + " notes used";
						noteUsed = true;
					}

					int eventsUsed = p.GetUsedParametersFromInstrument(Track);

					if (eventsUsed > 0)
					{
						mEvents.Text = Math.ToStringFast(eventsUsed) + " parameters used";
						eventUsed = true;
					}
				}
			}

			if (!noteUsed)
				mNotes.Text = string.Empty;

			if (!eventUsed)
				mEvents.Text = string.Empty;
		}


	}
}
