/*
 * Hosts a content view, created by reflection from TWindowContent, inside a ZWindow page that the
 * navigation stack can push and pop. The constructor builds a two-row grid: a title bar with a
 * Back button and a label, and the content below it. It then hands the application and this window
 * to the content's Initialize. Show hands the parameter and content to the ZWindow and pushes it,
 * but only while it is closed. Close pops the page and raises OnClosing. IsOpen and Title read
 * through to the ZWindow, which calls back into Close when the page leaves by a path other than
 * Close.
 */
using System;
using SharpDepend.Architecture.Windows;
using Xamarin.Forms;

namespace SharpDepend.XamarinForms.Architecture.Windows
{
    public class BaseWindow<TWindowContent, TController, TApplication> : Grid, IWindowBase<TApplication>
        where TWindowContent : View, IWindowContent<TController, TApplication>
        where TController : class, IController<TApplication>
    {
        public ZWindow<TApplication> ParentWindow { get; private set; }

        public IBaseWindowContent<TApplication> WindowContent { get; private set; }
        public IBaseWindowContent<TApplication> Window
        {
            get
            {
                return WindowContent;
            }
        }

        public string Title
        {
            get
            {
                return ParentWindow.Title;
            }
            set
            {
                ParentWindow.Title = value;
            }
        }

        View mContentView;
        Label labelTitle;

        public BaseWindow(TApplication application, NavigationPage navigation)
        {
            // TWindowContent needs a public parameterless constructor. The same object serves as
            // the content interface and, on the next line, as the view placed in the grid, so the
            // cast fails if the type does not implement IBaseWindowContent.
            WindowContent = (IBaseWindowContent<TApplication>)Activator.CreateInstance(typeof(TWindowContent));
            mContentView = (View)WindowContent;
            CheckIWindowInstance();

            var title = WindowContent.Title;

            ParentWindow = new ZWindow<TApplication>(navigation);
            ParentWindow.Title = title;
            ParentWindow.WindowsBase = this;

            var titlePanel = new StackLayout();
            titlePanel.Orientation = StackOrientation.Horizontal;

            var buttonBack = new Button();
            buttonBack.Text = "Back";
            // The button goes through the navigation page's back-button handling rather than
            // calling Close, so the page leaves the stack and ZWindow.OnDisappearing runs the
            // close path.
            buttonBack.Clicked += (e, l) =>
            {
                navigation.SendBackButtonPressed();
            };
            titlePanel.Children.Add(buttonBack);

            labelTitle = new Label();
            labelTitle.Text = title;
            titlePanel.Children.Add(labelTitle);

            var panelInfo = new Grid();
            // Row 0 is a fixed 60-unit title bar. Row 1 is the only star row, so its weight of 50
            // has no effect and it takes all remaining height.
            panelInfo.RowDefinitions.Add(new RowDefinition() { Height = 60 });
            panelInfo.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(50, GridUnitType.Star) });

            panelInfo.Children.Add(titlePanel);
            panelInfo.Children.Add(mContentView);
            // The title panel has no row set, so it stays in row 0.
            mContentView.SetValue(Grid.RowProperty, 1);

            ParentWindow.Content = panelInfo;

            // This runs last so the content sees a window whose page, title bar and layout already
            // exist.
            WindowContent.Initialize(application, this);
        }

        public void Show(object parameter)
        {
            // A second Show while the page is on the stack is ignored, so the parameter is not
            // replaced.
            if (!IsOpen)
            {
                ParentWindow.Parameter = parameter;
                // ZWindow.OnAppearing calls WindowContent.OnShown, so this must be set before the
                // push.
                ParentWindow.WindowContent = WindowContent;
                var title = WindowContent.Title;
                ParentWindow.Title = title;
                // The title is read again because the content may have changed it since
                // construction. The Title setter updates only the page, not this label.
                labelTitle.Text = title;
                ParentWindow.Show();
            }
        }

        void CheckIWindowInstance()
        {
            if (WindowContent == null)
            {
                throw new Exception("Windows is not a part of IWindowBase.");
            }
        }

        /// <summary>
        /// When the user backs out, ZWindow has already marked itself closed before it calls here.
        /// The pop below is then skipped and only OnClosing fires.
        /// </summary>
        public void Close()
        {
            ParentWindow.Close();
            if (OnClosing != null)
                OnClosing();
        }

        public bool IsOpen { get { return !ParentWindow.IsClosed; } }

        public event Action OnClosing;
    }
}
