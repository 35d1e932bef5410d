/*
 * A user control that acts as the BaseExporterViewer for a BaseExporterController it creates. It
 * lists an album's songs and adds one settings tab per audio file description. It also shows
 * render progress. Picking a song forwards it to the container window's controller, which is only
 * known after Initialize. Picking a tab passes that tab's description to the control's own
 * controller, and the render button goes to that same controller.
 */
namespace OblaTo.Controls.AlbumProperties
{
    using System.Collections.Generic;
    using ValraVo;
    using ValraVo.WindowsManager.Windows;
    using System.Windows;
    using System.Windows.Controls;
    using RaltaTo.Core.Album;
    using RaltaTo.Core.Utils;
    using ValraVo.WindowsManager.Windows.Album;
    using RaltaTo.Core.DspHost;
    using SoundEngine3.AudioContent;
    using SoundEngine3.AudioFile;

    /// <summary>
    /// Interaction logic for ZAlbumProperties.xaml
    /// </summary>
    public partial class ZAlbumProperties : UserControl, BaseExporterViewer
    {
        /// <summary>
        /// This field stays null until Initialize runs. SongList_SelectionChanged dereferences it,
        /// so Initialize must be called before the user can pick a song.
        /// </summary>
        private IAlbumPropertiesContainerWindow mWindow;
        private BaseExporterController mModel;
        
        public ZAlbumProperties(IValraVoApplication application)
        {
            InitializeComponent();
            this.Name = "Standard";
            // This control is handed to the controller as its viewer.
            mModel = new BaseExporterController(application, this);
            SongList.SelectionChanged += SongList_SelectionChanged;
            RendererContainer.SelectionChanged += RendererContainer_SelectionChanged;
        }

        public void Initialize(IAlbumPropertiesContainerWindow window)
        {
            mWindow = window;
        }

        private void SongList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedItem is null when the selection is cleared, for example by
            // SongList.Items.Clear in OnSetAlbum. The null check keeps that case away from the
            // window's controller.
            Song song = (Song)SongList.SelectedItem;
            if(song != null)
                mWindow.Controller.SelectSong(song);
        }

        public void OnSetAlbum(AlbumSolutionFile album)
        {
            this.AlbumName.Text = album.Filename;
            this.AlbumGenre.Text = album.AlbumGenre;
            // The list is cleared before filling, so a new album replaces the previous songs
            // rather than appending to them. The items are the Song objects themselves.
            this.SongList.Items.Clear();
            foreach (Song song in album.Songs)
            {
                this.SongList.Items.Add(song);
            }
        }

        private void StartRender_Click(object sender, RoutedEventArgs e)
        {
            // Controller returns mModel, the same controller that receives tab selections.
            this.Controller.StartStopRender();
        }

        //
        // BaseExporterViewer implementation
        //
        public void OnStartRender()
        {
        }

        public void OnRenderProgress(Song song, ProgressState state, double percent)
        {
            if (song != null)
            {
                // percent is a fraction that is scaled and truncated toward zero. For example,
                // 0.425 gives (int)42.5 = 42, shown as "name - state (42%)".
                Info.Text = song.SongName + " - " + state.ToString() + " (" + (int)(percent * 100) + "%)";
            }
            else
            {
                // Without a song, only the state and the percentage are shown.
                Info.Text = state.ToString() + " (" + (int)(percent * 100) + "%)";
            }
        }

        public BaseExporterController Controller
        {
            get
            {
                return this.mModel;
            }
        }

        private void RendererContainer_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged is a routed event, so selection changes in combo boxes inside a
            // tab's settings also bubble up here. The handler reads RendererContainer.SelectedItem
            // rather than e, so in that case it re-applies the current tab's description.
            TabItem item = RendererContainer.SelectedItem as TabItem;
            if (item != null)
            {
                // Tag holds the AudioFileDescription stored by OnAudioDescriptionAdded. The
                // as-cast gives null for any other Tag value.
                this.mModel.SetAudioFileDesciption(item.Tag as AudioFileDescription);
            }
        }

        public void OnAudioDescriptionAdded(string header, AudioFileDescription audioFilDesc, IEnumerable<IParameterControl> settings)
        {
            // Each call adds one tab. Its Tag carries the description for
            // RendererContainer_SelectionChanged, and its content stacks the settings controls in
            // enumeration order.
            TabItem item = new TabItem();
            item.Header = header;
            item.Tag = audioFilDesc;
            StackPanel panel = new StackPanel();
            foreach (var control in settings)
            {
                // Each setting must be a UIElement, or the cast throws.
                // ParameterComboboxListboxItem qualifies as a UserControl.
                panel.Children.Add((UIElement)control);
            }
            item.Content = panel;
            RendererContainer.Items.Add(item);
        }
    }
}
