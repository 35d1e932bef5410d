/*
 * Shows a page with a name entry and an "Add track" button above a vertically scrolling list of
 * track rows. After Initialize registers it, the controller drives the list through the interface
 * callbacks. A dictionary maps each Track to its row, and every indexer lookup throws
 * KeyNotFoundException for a track that was never created here. New rows are inserted at the top,
 * so the list runs newest first.
 */
using RaltaTo.Classes;
using RaltaTo.Classes.Primitives;
using RaltaTo.Controls.Sub;
using SoundEngine3.SequenceContent;
using System.Collections.Generic;
using Xamarin.Forms;
using ValraVo;
using ValraVo.ApplicationInterface;

namespace RaltaTo.Controls
{
    public class ZTracks : Grid, ITracksInterface, IPage
    {
        private IValraVoApplication mApplication;

        private StackLayout tracks;
        private Dictionary<Track, ZTrack> mAllTracks;

        private bool mFocus = false;
        internal ZEntry NewPatternName;

        public ZTracks()
        {
            // Row 0 has a fixed height for the entry bar. Row 1 uses the default star height and
            // fills the rest with the list.
            RowDefinitions.Add(new RowDefinition { Height = XExt.XSize(60) });
            RowDefinitions.Add(new RowDefinition());

            mAllTracks = new Dictionary<Track, ZTrack>();

            var stackLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal
            };
            // With no row set, this bar falls into row 0.
            Children.Add(stackLayout);

            NewPatternName = new ZEntry { Text = string.Empty, HorizontalOptions = LayoutOptions.FillAndExpand };
            stackLayout.Children.Add(NewPatternName);

            ZButton add = new ZButton
            {
                ZBackgroundColor = GlobalColors.GreenButtonColor,
                Text = "Add track",
            };
            add.Clicked += add_Clicked;
            add.WidthRequest = XExt.XSize(200);
            stackLayout.Children.Add(add);

            var scrollView = new ScrollView
            {
                Orientation = ScrollOrientation.Vertical,
            };

            tracks = new StackLayout();
            scrollView.Content = tracks;
            SetRow(scrollView, 1);
            Children.Add(scrollView);
        }
        
        #region ITracksInterface

        public string Name { get { return "Instruments"; } }

        public string Image { get { return "Images/Icons/menu_tracks.png"; } }

        public void Initialize(IValraVoApplication application)
        {
            mApplication = application;
            mApplication.Core.ZSController.HostApplication.TracksInterface = this;
        }

        public void OnFocus()
        {
            mFocus = true;
        }

        public void OnUnfocus()
        {
            mFocus = false;
        }

        private void add_Clicked(object sender, System.EventArgs e)
        {
            // The entry text, even if empty, is passed to the controller as the name for the new
            // synthesizer.
            mApplication.Core.ZSController.ShowAddSyntheziser(this.NewPatternName.Text);
        }

        public void OnCreatedTrack(Track track)
        {
            ZTrack mTrack = new ZTrack(mApplication, track);
            mTrack.HeightRequest = XExt.XSize(60);
            // Add throws ArgumentException if the same Track is reported as created twice.
            mAllTracks.Add(track, mTrack);
            tracks.Children.Insert(0, mTrack);
        }

        public void OnRemoveTrack(Track track)
        {
            // An unknown track throws here, before any row is removed.
            ZTrack mTrack = mAllTracks[track];
            tracks.Children.Remove(mTrack);
            mAllTracks.Remove(track);
        }

        public void OnClearAllHighlighted()
        {
            foreach (KeyValuePair<Track, ZTrack> pair in mAllTracks)
            {
                pair.Value.Highlight = false;
            }
        }

        public void OnTrackHighlighted(Track track, bool highlighted)
        {
            mAllTracks[track].Highlight = highlighted;
        }

        public void OnTrackSelected(Track track)
        {
            // The chosen row is marked first, then every other row is cleared, leaving exactly one
            // selected.
            mAllTracks[track].Selected = true;

            foreach (KeyValuePair<Track, ZTrack> pair in mAllTracks)
            {
                if (pair.Value.Track != track)
                {
                    pair.Value.Selected = false;
                }
            }
        }

        public void OnMixerChannelIndexChanged(Track track, int newMixerChannelIndex)
        {
            mAllTracks[track].OnMixerChannelIndexChanged(newMixerChannelIndex);
        }

        public void OnMidiSignaled(Track track, double level)
        {
            // MIDI levels reach the rows only while this page has focus.
            if (mFocus)
            {
                mAllTracks[track].MidiSignaled(level);
            }
        }

        public void OnTrackUpdated(Track track)
        {
            mAllTracks[track].Update();
        }

        public void OnTrackIndexChanged(Track track, int newIndex)
        {
            // The row is rebuilt rather than moved: it is removed, recreated, reinserted and
            // refreshed with Update.
            OnRemoveTrack(track);
            ZTrack mTrack = new ZTrack(mApplication, track);
            mTrack.HeightRequest = XExt.XSize(60);
            mAllTracks.Add(track, mTrack);
            // Positions count from the end because the list is newest first. With 3 remaining
            // rows, newIndex 0 goes to the bottom (3) and newIndex 3 goes to the top (0). A
            // newIndex outside 0 to the remaining count makes Insert throw.
            tracks.Children.Insert(tracks.Children.Count - newIndex, mTrack);
            mTrack.Update();
        }

        #endregion
    }
}
