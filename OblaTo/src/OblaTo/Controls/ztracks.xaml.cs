/*
 * Tracks page that shows one ZTrack control for each engine Track and keeps the controls in step
 * with the engine. Initialize registers the page as the host's tracks interface, and the engine
 * then drives it through the On... callbacks. mAllTracks maps each Track to its control. The
 * callbacks that update, select or remove a track look the control up by indexer, so a track that
 * was never added throws KeyNotFoundException. The order of PatternsPlaceholder's children is the
 * order of the tracks on screen.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;
using SoundEngine3;
using SoundEngine3.SequenceContent;

namespace OblaTo.Controls
{
    /// <summary>
    /// Interaction logic for ZTracks.xaml
    /// </summary>
    public partial class ZTracks : UserControl, ValraVo.ApplicationInterface.ITracksInterface, ValraVo.ApplicationInterface.IPage
    {
        ValraVo.IValraVoApplication mApplication;
        List<ZTrack> mAllPatterns;
        Dictionary<Track, ZTrack> mAllTracks;
        List<ZTrack> mHighlightedTracks;
        ZInstrumentRoll mDockInstrumentRoll;

        public string Image
        {
            get { return "Images/Icons/menu_tracks.png"; }
        }

        public ZTracks()
        {
            mAllPatterns = new List<ZTrack>();
            mAllTracks = new Dictionary<Track, ZTrack>();
            mHighlightedTracks = new List<ZTrack>(64);

            InitializeComponent();
            // Set after InitializeComponent, so it replaces any Name given in the XAML.
            Name = "Instruments";
        }

        /// <summary>
        /// Must run before the engine reports any track, because AddTrack needs mApplication to
        /// build the control and the thumbnail.
        /// </summary>
        public void Initialize(ValraVo.IValraVoApplication application)
        {
            mApplication = application;
            mDockInstrumentRoll = mApplication.HostWindow.GetBaseDock<ZInstrumentRoll>();
            mApplication.Core.ZSController.HostApplication.TracksInterface = this;
        }

        public void OnFocus()
        {

        }

        public void OnUnfocus()
        {

        }

        private void NewPattern_Click(object sender, RoutedEventArgs e)
        {
            mApplication.Core.ZSController.ShowAddSyntheziser();
        }

        public void OnCreatedTrack(Track track)
        {
            AddTrack(track);
        }

        public void OnRemoveTrack(Track track)
        {
            RemoveTrack(track);
        }

        public void OnClearAllHighlighted()
        {
            foreach (var track in mAllTracks)
                track.Value.Highlight = false;
        }

        public void OnTrackHighlighted(Track track, bool highlighted)
        {
            mAllTracks[track].Highlight = highlighted;
        }

        public void OnTrackSelected(Track track)
        {
            // The chosen track is marked first and every other control is then cleared, which
            // leaves exactly one selected when the track is known.
            mAllTracks[track].Selected = true;

            foreach (var t in mAllTracks)
            {
                if (t.Value.Track != track)
                    t.Value.Selected = false;
            }
        }

        public void OnMixerChannelIndexChanged(Track track, int newMixerChannelIndex)
        {
            mAllTracks[track].MixeerChannelEditor.Value = newMixerChannelIndex;
        }

        private ZTrack AddTrack(Track track)
        {
            ZTrack zTrack = new ZTrack(mApplication, track);
            // Adding the same Track twice throws ArgumentException from the dictionary before the
            // control reaches the panel.
            mAllTracks.Add(track, zTrack);
            PatternsPlaceholder.Children.Add(zTrack);

            // The thumbnail comes from the track's DSP plugin and is decoded into an image source
            // for the control's DspImage.
            System.IO.Stream streamImage = mApplication.Core.DspThumbnails.GetThumbIcon(track.DspSynthesizer.DspPlugin);
            zTrack.DspImage.Source =  BitmapFrame.Create(streamImage);

            return zTrack;
        }

        private void RemoveTrack(Track track)
        {
            // The control leaves the panel and the map before it is disposed.
            ZTrack zTrack = mAllTracks[track];
            PatternsPlaceholder.Children.Remove(zTrack);
            mAllTracks.Remove(track);
            zTrack.Dispose();
        }

        public void OnTrackUpdated(Track track)
        {
            mAllTracks[track].Update();
        }


        public void OnTrackIndexChanged(Track track, int newIndex)
        {
            // newIndex counts children after the removal. With [A, B, C], moving A to 2 removes it
            // to give [B, C], then inserts it at 2 to give [B, C, A]; an index past that count
            // throws.
            ZTrack zTrack = mAllTracks[track];
            PatternsPlaceholder.Children.Remove(zTrack);
            PatternsPlaceholder.Children.Insert(newIndex, zTrack);
        }

        public void OnMidiSignaled(Track track, double level)
        {
            // Unlike the other lookups, this one checks first, so a level for an unknown track is
            // ignored.
            if(mAllTracks.ContainsKey(track))
                mAllTracks[track].MidiLevel = level;
        }

    }
}
