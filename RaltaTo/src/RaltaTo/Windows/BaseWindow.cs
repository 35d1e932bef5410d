/*
 * Wraps any IWindowContent type in a tool window with a shared header row. The constructor creates
 * a T instance and uses it as a Xamarin.Forms View. It gets a tool window from WindowFactory and
 * sets a back button, title label and play and stop buttons above the content. It calls the
 * content's Initialize last, passing this wrapper. Sequencer state events swap the play icon. Show
 * and Close drive the parent window, and Close also raises OnClosing for the content.
 */
namespace RaltaTo.Windows
{
    using global::ValraVo;
    using global::ValraVo.WindowsManager;
    using PrireNex_3;
    using Shared;
    using System;
    using Xamarin.Forms;
    using RaltaTo.Classes;
    using RaltaTo.Classes.Primitives;
    using SoundEngine3.AudioContent;
    using SoundEngine3.AudioProcessing;
    using ValraVo.WindowsManager.Windows;

    /// <summary>
    /// T has no new() constraint, so Activator.CreateInstance&lt;T&gt; fails at runtime unless T
    /// has a public parameterless constructor. The cast to View also throws unless T derives from
    /// View.
    /// </summary>
    public class BaseWindow<T> : Grid, IWindowBase where T : class, IWindowContent
    {
        IValraVoApplication mApplication;

        public ZWindow ParentWindow { get; private set; }
        public T WindowContent { get; private set; }
        public IWindowContent Window { get { return WindowContent; } }
        private View mContentView;
        private ZLabel labelTitle;
        /// <summary>
        /// Reads and writes go through ParentWindow, so this works only after the constructor sets
        /// it. Setting it does not update the header label, which Show refreshes.
        /// </summary>
        public string Title
        {
            get
            {
                return this.ParentWindow.Title;
            }
            set
            {
                this.ParentWindow.Title = value;
            }
        }

        /// <summary>
        /// Both icons are kept so that the sequencer handler switches between the same two loaded
        /// images instead of loading them again.
        /// </summary>
        ImageSource mImagePlay = XamarinFormsHelper.ResourceImage("Images/Icons/musicmenu_play.png");
        ImageSource mImagePause = XamarinFormsHelper.ResourceImage("Images/Icons/musicmenu_pause.png");

        /// <summary>
        /// These are fields rather than locals because SoundEngine_OnSequencerStateChanged changes
        /// play.Image after construction.
        /// </summary>
        ZButton play = new ZButton();
        ZButton stop = new ZButton();
        public BaseWindow(IValraVoApplication application)
        {
            // The order matters: the content is created and cast first, then the window is made
            // from its Title, and Initialize runs only after the layout is complete.
            mApplication = application;
            // Create the T Implementation
            WindowContent = Activator.CreateInstance<T>();

            // Get the T content as View.
            this.mContentView = (View)(object)WindowContent;

            // Checks if WindowContent is not null.
            CheckIWindowInstance();

            // Creates a window.
            string title = WindowContent.Title;
            this.ParentWindow = WindowFactory.GetToolWindow(title, WindowContent, application);
            // The back reference lets the window side reach this wrapper.
            this.ParentWindow.WindowsBase = this;
            // Set the content.
            var layoutTopColumn = new StackLayout();
            layoutTopColumn.Orientation = StackOrientation.Horizontal;
            var back = new ZButton();
            back.Image = XamarinFormsHelper.ResourceImage("Images/Icons/back.png");
            // The back, play and stop handlers all cast application to App, so they throw
            // InvalidCastException if another IValraVoApplication is passed.
            back.Clicked += (e2, s2) =>
            {
                var app = ((App)application);
                app.Navigator.SendBackButtonPressed();
            };
            layoutTopColumn.Children.Add(back);

            labelTitle = new ZLabel();
            labelTitle.Text = title;
            // Each size change refits the title's font through MLabel_SizeChanged.
            labelTitle.SizeChanged += MLabel_SizeChanged;
            labelTitle.HorizontalOptions = LayoutOptions.FillAndExpand;
            layoutTopColumn.Children.Add(labelTitle);

            application.Core.SoundEngine.OnSequencerStateChanged += SoundEngine_OnSequencerStateChanged;
            
            
            play.Image = mImagePlay;
            play.Clicked += (e, s) =>
            {
                var app = (App)application;
                app.Core.ZSController.Play();
            };
            layoutTopColumn.Children.Add(play);

            stop.Image = XamarinFormsHelper.ResourceImage("Images/Icons/musicmenu_stop.png");
            stop.Clicked += (e, s) =>
            {
                var app = (App)application;
                app.Core.ZSController.Stop();
            };
            layoutTopColumn.Children.Add(stop);            

            var content = new Grid();
            // Row 0 holds the header at a fixed, scaled height of 60. The star row is the only
            // proportional one, so it takes all the remaining height whatever its weight.
            content.RowDefinitions.Add(new RowDefinition() { Height = 60d.XSize() });
            content.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(50, GridUnitType.Star) });
            content.Children.Add(layoutTopColumn);
            content.Children.Add(mContentView);
            // The content goes in row 1. layoutTopColumn has no row set, so it stays in row 0.
            Grid.SetRow(mContentView, 1);
            ParentWindow.Content = content;

            // Initialize.
            WindowContent.Initialize(application, this);
        }

        /// <summary>
        /// The icon change is handed to ZSController.InvokeNowOrLater instead of being made on the
        /// thread that raised the event.
        /// </summary>
        private void SoundEngine_OnSequencerStateChanged(SoundEngine3.SequencerState state)
        {
            mApplication.Core.ZSController.InvokeNowOrLater(()=>
            {
                switch (state)
                {
                    // Playing shows the pause icon. Stop and LoopStreaming show play, and any
                    // other state leaves the current icon.
                    default:
                        break;
                    case SoundEngine3.SequencerState.Playing:
                        play.Image = mImagePause;
                        break;
                    case SoundEngine3.SequencerState.Stop:
                        play.Image = mImagePlay;
                        break;
                    case SoundEngine3.SequencerState.LoopStreaming:
                        play.Image = mImagePlay;
                        break;
                }

            });
        }

        /// <summary>
        /// This flag is a re-entrancy guard. Setting FontSize can resize the label and raise
        /// SizeChanged again inside the same call, and the flag makes that nested call do nothing.
        /// </summary>
        bool mSizeChangedNow;
        private void MLabel_SizeChanged(object sender, EventArgs e)
        {
            var label = sender as ZLabel;
            if (!mSizeChangedNow)
            {
                mSizeChangedNow = true;
                label.FontSize = XamarinFormsHelper.FontSizeMatchedFromView(label);
                mSizeChangedNow = false;
            }
        }

        /// <summary>
        /// A focused window is left alone, so its parameter is not replaced. Otherwise the title is
        /// read again after Show, so a Title that changed since construction reaches both the
        /// window and the label.
        /// </summary>
        public void Show(object parameter)
        {
            if (!this.ParentWindow.IsFocused)
            {
                this.ParentWindow.Parameter = parameter;
                this.ParentWindow.WindowContent = WindowContent;
                this.ParentWindow.Show();

                string title = WindowContent.Title;
                this.ParentWindow.Title = title;
                labelTitle.Text = title;
            }
        }

        /// <summary>
        /// Checks if the WindowContent is not null.
        /// </summary>
        private void CheckIWindowInstance()
        {
            if (WindowContent == null)
            {
                throw new PrireNexHostException("Windows is not a part of IWindowBase.");
            }
        }

        /// <summary>
        /// The parent closes first, so OnClosing handlers such as ZAudioInput's run after the
        /// window is already closed.
        /// </summary>
        public void Close()
        {
            this.ParentWindow.Close();
            this.OnClosing?.Invoke();
        }

        public bool IsOpen
        {
            get
            {
                return !ParentWindow.IsClosed;
            }
        }

        public event Action OnClosing;
    }
}
