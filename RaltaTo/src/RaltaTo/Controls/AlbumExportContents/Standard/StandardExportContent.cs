/*
 * Album export panel with album name and genre entries, a render/abort button with a progress bar,
 * and one tab per audio file description holding its settings controls. It creates a
 * BaseExporterController with itself as the viewer. The button forwards to StartStopRender, and
 * the controller reports back through OnRenderProgress and OnAudioDescriptionAdded. While a render
 * runs, every collected input view is disabled except the button, which then acts as abort.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using ValraVo;
using ValraVo.WindowsManager.Windows.Album;
using RaltaTo.Core.Utils;

using Xamarin.Forms;
using RaltaTo.Classes.Primitives;
using RaltaTo.Classes;
using SoundEngine3.AudioFile;



namespace RaltaTo.Controls.AlbumExportContents.Standard
{
    class StandardExportContent : Grid, BaseExporterViewer
    {
        /// <summary>
        /// The button label switches between these two texts according to the render progress
        /// state.
        /// </summary>
        const string TEXT_RENDER_SONG = "Render song";
        const string TEXT_ABORT_SONG = "Abort render...";

        private ValraVo.IValraVoApplication mApplication;
        private ValraVo.WindowsManager.Windows.IAlbumPropertiesContainerWindow mWindow;
        private ValraVo.WindowsManager.Windows.Album.BaseExporterController mModel;

        #region Viewer
        public string Name { get { return "Standard"; } }
        public ValraVo.WindowsManager.Windows.Album.BaseExporterController Controller { get { return mModel; } }
        #endregion

        internal Image AlbumImage = new Image();
        internal ZEntry AlbumName = new ZEntry();
        internal ZEntry AlbumGenre = new ZEntry();
        internal ZButton StartRenderSong = new ZButton();
        internal ZLabel Info = new ZLabel();
        internal ProgressBar Progress = new ProgressBar();
        internal TabControl RendererContainer = new TabControl();


        /// <summary>
        /// Views toggled by SetEnable; filled recursively and without duplicates.
        /// </summary>
        private List<View> mDisabable = new List<View>();
        /// <summary>
        /// Walks Layout and ContentView children depth-first and adds containers as well as leaves.
        /// Any container holding a view that must stay enabled therefore has to be removed
        /// afterwards.
        /// </summary>
        private void _AddDisabable(View view)
        {
            if (view != null)
            {
                if (view is Xamarin.Forms.Layout<View>)
                {
                    foreach (var view2 in ((Xamarin.Forms.Layout<View>)view).Children)
                        _AddDisabable(view2);
                }
                else if (view is Xamarin.Forms.ContentView)
                {
                    _AddDisabable(((Xamarin.Forms.ContentView)view).Content);
                }

                // Prevents double entries when a subtree is walked again.
                if (!mDisabable.Contains(view))
                    mDisabable.Add(view);
            }
        }
        private void SetEnable(bool enable)
        {
            foreach (var view in mDisabable)
                view.IsEnabled = enable;
        }

        public StandardExportContent(IValraVoApplication application)
        {
            mApplication = application;

            // Two XSize(40) side columns frame a centre column that takes the remaining width.
            ColumnDefinitions.Add(new ColumnDefinition() { Width = (GridLength)this.XSize(40) });
            ColumnDefinitions.Add(new ColumnDefinition());
            ColumnDefinitions.Add(new ColumnDefinition() { Width = (GridLength)this.XSize(40) });

            // On Windows Phone the side columns get black filler views; on other platforms they
            // stay empty.
            if (Xamarin.Forms.Device.OS == TargetPlatform.WinPhone)
            {
                ContentView left = new ContentView() { VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand, BackgroundColor = Color.Black };
                Grid.SetColumn(left, 0);
                Children.Add(left);

                ContentView right = new ContentView() { VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand, BackgroundColor = Color.Black };
                Grid.SetColumn(right, 2);
                Children.Add(right);
            }

            StackLayout main = new StackLayout();
            Grid.SetColumn(main, 1);
            Children.Add(main);


            var label = new ZLabel();
            label.Text = "Album name";
            main.Children.Add(label);
            AlbumName.SetXHeight(60);
            main.Children.Add(AlbumName);


            var label2 = new ZLabel();
            label2.Text = "Genre";
            main.Children.Add(label2);
            AlbumGenre.SetXHeight(60);
            main.Children.Add(AlbumGenre);

            StartRenderSong.Clicked += new EventHandler(StartRender_Click);
            StartRenderSong.Text = TEXT_RENDER_SONG;
            StartRenderSong.SetXHeight(60);
            StartRenderSong.SetXWidth(300);

            Progress.BackgroundColor = GlobalColors.ZGlobalGridColor;

            // Progress and Info share one grid cell, so the text overlays the bar.
            var progressPanel = new Grid();
            progressPanel.HorizontalOptions = LayoutOptions.FillAndExpand;
            progressPanel.Children.Add(Progress);
            progressPanel.Children.Add(Info);

            var panel = new StackLayout() { Orientation = StackOrientation.Horizontal };
            panel.Children.Add(StartRenderSong);
            panel.Children.Add(progressPanel);
            main.Children.Add(panel);


            var label3 = new ZLabel();
            label3.Text = "Render output";
            main.Children.Add(label3);

            RendererContainer.SelectionChanged += SelectionChanged;
            main.Children.Add(RendererContainer);

            // The controller receives this viewer and calls back into it for progress and new
            // tabs.
            mModel = new ValraVo.WindowsManager.Windows.Album.BaseExporterController(application, this);

            // Collects every child created so far, except the render button and the layouts holding
            // it. Tabs added later register themselves in OnAudioDescriptionAdded.
            _AddDisabable(this);
            mDisabable.Remove(StartRenderSong);
            mDisabable.Remove(panel);
            mDisabable.Remove(main);
            mDisabable.Remove(this);

        }

        /// <summary>
        /// Tag holds the AudioFileDescription set in OnAudioDescriptionAdded; a tag of another type
        /// passes null.
        /// </summary>
        private void SelectionChanged(TabItem selectedItem)
        {
            if (Controller != null)
                Controller.SetAudioFileDesciption(selectedItem.Tag as AudioFileDescription);
        }

        #region Viewer
        public void OnSetAlbum(RaltaTo.Core.Album.AlbumSolutionFile album)
        {
        }

        private void SongList_SelectionChanged()
        {
        }

        public void Initialize(ValraVo.WindowsManager.Windows.IAlbumPropertiesContainerWindow window)
        {
            mWindow = window;
        }

        void StartRender_Click(object sender, EventArgs e)
        {
            // One button both starts and aborts; the controller chooses which.
            Controller.StartStopRender();
        }

        public void OnStartRender()
        {
        }

        /// <summary>
        /// percent is a 0..1 fraction. For example, 0.457 shows as "45%" because the int cast
        /// truncates, and sets the bar to 0.457.
        /// </summary>
        public void OnRenderProgress(RaltaTo.Core.Album.Song song, ProgressState state, double percent)
        {
            // Any other state leaves the button text and enabled state unchanged.
            switch (state)
            {
                case ProgressState.Started:
                    this.StartRenderSong.Text = TEXT_ABORT_SONG;
                    this.SetEnable(false);
                    break;
                case ProgressState.Aborted:
                    this.StartRenderSong.Text = TEXT_RENDER_SONG;
                    this.SetEnable(true);
                    break;
                case ProgressState.Finished:
                    this.StartRenderSong.Text = TEXT_RENDER_SONG;
                    this.SetEnable(true);
                    break;
            }

            // Without a song, only the state and the percentage are shown.
            if (song != null)
                Info.Text = song.SongName + " - " + state.ToString() + " (" + (int)(percent * 100.0) + "%)";
            else
                Info.Text = state.ToString() + " (" + (int)(percent * 100.0) + "%)";

            Progress.Progress = percent;
        }

        /// <summary>
        /// Each setting is cast to View, so every control passed in must be one. Its views join the
        /// disabable set so that a render locks them too.
        /// </summary>
        public void OnAudioDescriptionAdded(string header, AudioFileDescription audioFilDesc, IEnumerable<RaltaTo.Core.DspHost.IParameterControl> settings)
        {
            TabItem newItem = new TabItem();
            newItem.Header = header;
            newItem.Tag = audioFilDesc;

            var panel = new StackLayout();
            foreach (var setting in settings)
            {
                panel.Children.Add((View)setting);
            }

            _AddDisabable(panel);
            newItem.Content = panel;
            RendererContainer.Add(newItem);

            // Only the first tab added gets selected automatically; later tabs keep the current
            // selection.
            if(RendererContainer.SelectedIndex == -1)
                RendererContainer.SelectedIndex = 0;
        }

        #endregion
    }
}
