/*
 * Mixer page with a top menu row for naming and adding mixer channels, and a black placeholder
 * that hosts a graphics display. The display and placeholder start disabled and become active only
 * while the page has focus and no other window is shown over the app. OnFocus subscribes to the
 * App window events and OnUnfocus removes the same handlers, so each focus period holds one
 * subscription. Separately, touch input to the display is switched off while the hamburger menu is
 * showing.
 */
using System;
using Xamarin.Forms;
using SoundEngine3.AudioContent;
using ValraVo.ApplicationInterface;
using ValraVo;
using static SharpDepend.Manager;
using RaltaTo.Classes;
using RaltaTo.Classes.Primitives;
using PrireNex_3;

namespace RaltaTo.Controls
{
    class ZMixerboard : Grid, IMixerboardInterface
    {
        #region - - - - - - Properties - - - - - -

        /// <summary>
        /// Set only in the constructor; the focus and window handlers toggle its Enable flag.
        /// </summary>
        public SharpDepend.IGraphicsDisplay CurrentGraphicsHost { get; private set; }

        #endregion

        #region - - - - - - Fields - - - - - -

        private IValraVoApplication mApplication = null;
        private Grid RendererPlaceholder;

        internal ZEntry NewMixerChannelName;

        #endregion

        #region - - - IPage Members - - -

        /// <summary>
        /// Gets the string that indicate page name in the tab header.
        /// </summary>
        public string Name
        {
            get { return "Mixerboard"; }
        }

        /// <summary>
        /// Gets the relative/full path of the image file.
        /// </summary>
        public string Image
        {
            get { return "Images/Icons/menu_mixer.png"; }
        }

        #endregion - - -

        #region - - - - - - Constructor - - - - - -

        /// <summary>
        /// Initializes a new instance of the <see cref="ZMixerboard"/> class.
        /// </summary>
        public ZMixerboard()
        {
            // Row 0 is a fixed-height menu bar sized through XExt.XSize; row 1 has no height set,
            // so it takes the Grid default star size and fills the rest.
            this.RowDefinitions.Add(new RowDefinition()
            {
                Height = XExt.XSize(60)
            });
            this.RowDefinitions.Add(new RowDefinition()
            {
            });

            //Fill Menu
            StackLayout menu = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal
            };
            this.Children.Add(menu);

            NewMixerChannelName = new ZEntry()
            {
                Text = "New",
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            menu.Children.Add(NewMixerChannelName);

            ZButton addMixerChannelButton = new Classes.Primitives.ZButton()
            {
                ZBackgroundColor = GlobalColors.GreenButtonColor,
                Text = "Add mixer channel",
                WidthRequest = XExt.XSize(200),
            };
            addMixerChannelButton.Clicked += new EventHandler(Add_Clicked);

            menu.Children.Add(addMixerChannelButton);

            RendererPlaceholder = new Grid()
            {
                BackgroundColor = Color.Black,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(RendererPlaceholder, 1);
            this.Children.Add(RendererPlaceholder);

            // Starts disabled so nothing renders before OnFocus; the cast to View requires the
            // created display to be a Xamarin.Forms view.
            CurrentGraphicsHost = GraphicsDisplayManager.CreateGraphicsDisplay();
            CurrentGraphicsHost.Enable = false;
            GraphicsDisplayManager.AddMultitouch(CurrentGraphicsHost);
            RendererPlaceholder.Children.Add((View)CurrentGraphicsHost);
        }

        #endregion

        #region ======= Methods =======

        #region - - - Event Handlers- -

        void Add_Clicked(object sender, EventArgs e)
        {
            // The entry text is passed unchanged, so the default "New" becomes the channel name if
            // the user leaves it.
            mApplication.Core.ZSController.CreateMixerChannel(NewMixerChannelName.Text);
        }

        #endregion

        #region - - - - - - IMixerboardInterface Methods - - - - - -

        /// <summary>
        /// Initializes the page with the host application.
        /// </summary>
        /// <param name="application">The application.</param>
        public void Initialize(IValraVoApplication application)
        {
            mApplication = application;
            application.Core.ZSController.HostApplication.MixerboardInterface = this;

            // Synchronize graphics user inputs when hamburger menu is displayed/hided
            (application.HostWindow as MainPage).OnHamburgerMenuVisibilityChanged += (showed) =>
            {
                // Disable when it shown and enable when it hided
                SharpDepend.Classes.TouchManager.Instance.EnableListener((SharpDepend.Classes.ITouchListener)CurrentGraphicsHost, !showed);
            };
        }

        /// <summary>
        /// Called when this view/page got the focus.
        /// </summary>
        public void OnFocus()
        {
            CurrentGraphicsHost.Enable = true;
            this.RendererPlaceholder.IsVisible = true;

            App.OnFirstWindowShow += ZWindow_OnFirstWindowShow;
            App.OnLastWindowHide += ZWindow_OnLastWindowHide;
        }

        /// <summary>
        /// Called when this view/page lost the focus.
        /// </summary>
        public void OnUnfocus()
        {
            CurrentGraphicsHost.Enable = false;
            this.RendererPlaceholder.IsVisible = false;

            App.OnFirstWindowShow -= ZWindow_OnFirstWindowShow;
            App.OnLastWindowHide -= ZWindow_OnLastWindowHide;
        }

        /// <summary>
        /// A window opening over the app hides and disables the display even while this page has
        /// focus; ZWindow_OnLastWindowHide turns it back on.
        /// </summary>
        private void ZWindow_OnFirstWindowShow()
        {
            CurrentGraphicsHost.Enable = false;
            this.RendererPlaceholder.IsVisible = false;
        }

        private void ZWindow_OnLastWindowHide()
        {
            CurrentGraphicsHost.Enable = true;
            this.RendererPlaceholder.IsVisible = true;
        }

        public void OnMixerChannelUpdated(MixerChannel mixerChannel)
        {

        }

        #endregion

        #endregion
    }
}
