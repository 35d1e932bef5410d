/*
 * Holds the application's references to its user-interface parts and wires some of them into the
 * core when they are set. The track area and instrument roll interfaces are also kept in a
 * growable list, exposed read-only as GraphicsHosts. Setting either one updates that list, gives a
 * first assignment its beat snap options, and hands the interface's current graphics host to the
 * matching core manager. The video previewer setter passes its target to the core's video
 * previewer manager. The remaining interfaces are plain auto-properties with no side effects.
 */
namespace ValraVo.ApplicationInterface
{
    using System.Collections.Generic;

    using System.Collections.ObjectModel;
    using ValraVo.Sequencer;

    public sealed class HostApplicationInterface
    {
        private IValraVoApplication mApplication;
        private ITrackAreaInterface mTrackAreaInterface;
        private IInstrumentRollInterface mInstrumentAreaInterface;
        private IVideoPreviewer mVideoPreviewer;

        /// <summary>
        /// Backing list for GraphicsHosts. Only the track area and instrument roll setters add or
        /// remove entries.
        /// </summary>
        private List<IGraphicsHostInterface> mGraphicsHots;
        
        public HostApplicationInterface(IValraVoApplication application)
        {
            this.mGraphicsHots = new List<IGraphicsHostInterface>(4);
            // ReadOnlyCollection wraps the list rather than copying it, so later Add and Remove
            // calls on mGraphicsHots show through GraphicsHosts.
            this.GraphicsHosts = new ReadOnlyCollection<IGraphicsHostInterface>(mGraphicsHots);
            this.mApplication = application;
        }

        #region Interfaces
        public ReadOnlyCollection<IGraphicsHostInterface> GraphicsHosts { get; private set; }
        public ISolutionsArchiveInterface SolutionsArchiveInterface { get; set; }
        public ILibraryInterface LibraryInterface { get; set; }
        public ITracksInterface TracksInterface { get; set; }
        public IPatternsInterface PatternsInterface { get; set; }
        public ITrackAreaInterface TrackAreaInterface
        {
            get { return this.mTrackAreaInterface; }
            set
            {
                // When an interface is already set, the old one leaves the graphics host list.
                // Beat snaps are set up only when the field was null and the new value is not, so
                // a replacement interface is not given the snap list.
                if (this.mTrackAreaInterface != null)
                    this.mGraphicsHots.Remove(mTrackAreaInterface);
                else if (value != null)
                {
                    InitBeatSnaps(value, Snaps.Beat);
                }

                // Assigning null leaves the field and the manager unchanged, although the old
                // interface has already been removed from the list above.
                if (value != null)
                {
                    this.mTrackAreaInterface = value;
                    this.mGraphicsHots.Add(value);
                    this.mApplication.Core.TrackAreaManager.SetGraphicsHost(value.CurrentGraphicsHost);
                }
            }
        }
        public IInstrumentRollInterface InstrumentRollInterface
        {
            get { return this.mInstrumentAreaInterface; }
            set
            {
                if (this.mInstrumentAreaInterface != null)
                    this.mGraphicsHots.Remove(mInstrumentAreaInterface);
                else if (value != null)
                {
                    // The instrument roll starts on Snaps.Beat_8_in_1, where the track area setter
                    // starts on Snaps.Beat.
                    InitBeatSnaps(value, Snaps.Beat_8_in_1);
                }

                if (value != null)
                {
                    this.mInstrumentAreaInterface = value;
                    this.mGraphicsHots.Add(value);
                    this.mApplication.Core.InstrumentAndEventAreaManagerWrapper.SetGraphicsHost(value.CurrentGraphicsHost);
                }
            }
        }

        /// <summary>
        /// Registers seven snap options in a fixed order, from Bar through Beat_16_in_1, and then
        /// selects defaultSnap. defaultSnap is passed straight through without checking that it was
        /// one of those added.
        /// </summary>
        private static void InitBeatSnaps(IBaseAreaInterface value, Snap defaultSnap)
        {
            value.OnBeatSnapAdded(Snaps.Bar);
            value.OnBeatSnapAdded(Snaps.Beat);
            value.OnBeatSnapAdded(Snaps.Beat_2_in_1);
            value.OnBeatSnapAdded(Snaps.Beat_3_in_1);
            value.OnBeatSnapAdded(Snaps.Beat_4_in_1);
            value.OnBeatSnapAdded(Snaps.Beat_8_in_1);
            value.OnBeatSnapAdded(Snaps.Beat_16_in_1);

            value.OnBeatSnapSelected(defaultSnap);
        }

        public IMixerboardInterface MixerboardInterface { get; set; }
        public IToolbarInterface ToolbarInterface { get; set; }
        public ILoggerInterface LoggerInterface { get; set; }
        public IScriptEditor ScriptEditor { get; set; }
        public INetworkingInterface NetworkInterface { get; set; }
        public IVideoPreviewer VideoPreviewer
        {
            get
            {
                return this.mVideoPreviewer;
            }
            set
            {
                this.mVideoPreviewer = value;
                // Unlike the two setters above, this one has no null check, so
                // value.VideoPreviewerTarget is read on every assignment.
                this.mApplication.Core.VideoPreviewerManager.SetVidePreviewerTarget(value.VideoPreviewerTarget);
            }
        }
        public IWebbrowserInterface Webbrowser { get; set; }
        public IDrumPatternRollInterface DrumPatternRollInterface { get; set; }
        public IPatternOverviewInterface PatternOverviewInterface { get; set; }
        #endregion
    }
}
