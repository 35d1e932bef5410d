/*
 * Builds a grid row for one pattern and passes each button click to the application's controller,
 * always with the Pattern given at construction. The constructor stores the application and
 * pattern, builds the controls and then sets the name label from the pattern. Update later reads
 * the pattern's name and colour into the name button again. MidiSignaled repaints the small
 * activity light, with level as its alpha. No other state is kept besides the application and the
 * pattern.
 */
using Xamarin.Forms;
using SoundEngine3.SequenceContent;
using RaltaTo.Classes.Primitives;
using RaltaTo.Classes;
using SharpDepend;
using ValraVo;
using SharpDepend.Datatypes;
using SharpDepend.Classes;


namespace RaltaTo.Controls.Sub
{
    /// <summary>
    /// Row for one pattern: name button, activity light, up and down arrows, settings button and
    /// delete button, in columns 0 to 4.
    /// </summary>
    internal class ZPattern :ExtendedGridRow
    {
        /// <summary>
        /// Set only in the constructor and not checked for null, yet every click handler reaches
        /// the controller through it.
        /// </summary>
        private IValraVoApplication mApplication;


        private ZButton ButtonEdit;
        private ZButton ButtonRemove;
        private ZButton ButtonEditPattern;
        /// <summary>
        /// A software-rendered display in the narrow 10-unit column 1 that is repainted on note
        /// activity.
        /// </summary>
        private IGraphicsDisplay signaledColor;

        /// <summary>
        /// Fixed at construction by the private setter, so a row always stands for the same
        /// pattern.
        /// </summary>
        public Pattern Pattern
        {
            get;
            private set;
        }

        public ZPattern(IValraVoApplication application, Pattern pattern)
        {
            this.mApplication = application;
            Pattern = pattern;

            InitializeComponent();
            
            // InitializeComponent must run first, because it creates ButtonEdit.
            ButtonEdit.Text = pattern.Name;
        }

        /// <summary>
        /// The five columns are a star-width name column, then 10, 50, 50 and 50 units. The delete
        /// button is the only button not passed to AddButtonToAutoColoring and gets just the red
        /// background set here.
        /// </summary>
        private void InitializeComponent()
        {
            ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            ColumnDefinitions.Add(new ColumnDefinition() { Width = XExt.XSize(10) });
            ColumnDefinitions.Add(new ColumnDefinition() { Width = XExt.XSize(50) });
            ColumnDefinitions.Add(new ColumnDefinition() { Width = XExt.XSize(50) });
            ColumnDefinitions.Add(new ColumnDefinition() { Width = XExt.XSize(50) });


            #region Label
            ButtonEdit = new ZButton();
            ButtonEdit.Clicked += this.ButtonEdit_Clicked;
            Children.Add(ButtonEdit);

            AddButtonToAutoColoring(ButtonEdit);
            #endregion

            #region TrackSignaled

            signaledColor = SharpDepend.Manager.GraphicsDisplayManager.CreateGraphicsDisplay(
                SharpDepend.Classes.GraphicsDisplayHelper.CreateGraphic(SharpDepend.Manager.GraphicsDisplayManager,"Software"));
            ((View)signaledColor).SetValue(Grid.ColumnProperty, 1);
            Children.Add((View)signaledColor);

            #endregion

            #region Up/Down
            Grid upDown = new Grid();

            upDown.RowDefinitions.Add(new RowDefinition());
            upDown.RowDefinitions.Add(new RowDefinition());

            ZButton buttonEnabled = new ZButton()
            {
                Image = XamarinFormsHelper.ResourceImage("Images/Icons/arrow_up.png"),
                Padding = 1
            };
            buttonEnabled.Clicked += this.Up_Clicked;
            upDown.Children.Add(buttonEnabled);

            AddButtonToAutoColoring(buttonEnabled);

            ZButton buttonRemove = new ZButton()
            {
                Image = XamarinFormsHelper.ResourceImage("Images/Icons/arrow_down.png"),
                Padding = 1
            };
            buttonRemove.Clicked += this.Down_Clicked;
            buttonRemove.SetValue(Grid.RowProperty, 1);
            upDown.Children.Add(buttonRemove);
            AddButtonToAutoColoring(buttonRemove);

            Children.Add(upDown);
            Children[Children.Count - 1].SetValue(Grid.ColumnProperty, 2);

            #endregion

            #region OnOff / Edit
            ButtonEditPattern = new ZButton();
            ButtonEditPattern.Clicked += this.ButtonEditPattern_Clicked;
            ButtonEditPattern.Image = XamarinFormsHelper.ResourceImage("Images/Icons/tools.png");
            this.Children.Add(ButtonEditPattern);
            Children[Children.Count - 1].SetValue(Grid.ColumnProperty, 3);
            AddButtonToAutoColoring(ButtonEditPattern);
            #endregion

            #region Remove
            ButtonRemove = new ZButton();
            ButtonRemove.Clicked += this.ButtonRemove_Clicked;
            ButtonRemove.BackgroundColor = GlobalColors.RedButtonColor;
            ButtonRemove.Image = XamarinFormsHelper.ResourceImage("Images/Icons/delete.png");
            this.Children.Add(ButtonRemove);
            Children[Children.Count - 1].SetValue(Grid.ColumnProperty, 4);
            #endregion
        }


        private void ButtonEditPattern_Clicked(object sender, System.EventArgs e)
        {
            // Opens the pattern's settings window rather than the pattern editor, which is reached
            // through the name button's selection.
            mApplication.Core.ZSController.ShowPatternEditMetaWindow(Pattern);
        }

        private void Up_Clicked(object sender, System.EventArgs e)
        {
            mApplication.Core.ZSController.MovePatternUp(Pattern);
        }
        private void Down_Clicked(object sender, System.EventArgs e)
        {
            mApplication.Core.ZSController.MovePatternDown(Pattern);
        }

        /// <summary>
        /// level is used directly as the alpha of the light colour: 0 draws it fully transparent
        /// and 1 fully opaque. For example, 0.5 gives half-transparent text colour over the whole
        /// display.
        /// </summary>
        internal void MidiSignaled(double level)
        {
            // BeginRender and EndRender bracket the single fill, and the rectangle spans the full
            // render width and height, so the whole light is one colour.
            signaledColor.GraphicsDevice.BeginRender();
            Xamarin.Forms.Color c = GlobalColors.DigitalDisplayTextColor;

            // level is not clamped here, so the caller must keep it within the range a colour
            // alpha accepts.
            c = new Xamarin.Forms.Color(c.R, c.G, c.B, level);
            
            GraphicsDeviceHelper.Draw(signaledColor.GraphicsDevice, 
                new Vector4( 0,0, signaledColor.GraphicsDevice.RenderWidth,signaledColor.GraphicsDevice.RenderHeight),
                XamarinFormsHelper.GetColor(c));
            signaledColor.GraphicsDevice.EndRender();
        }
        internal void Update()
        {
            // Selected and Highlight are cleared while the pattern colour is applied, then
            // restored afterwards. This presumably keeps the selection or highlight colouring from
            // being captured by RefreshAutoColoring.
            bool selected = Selected;
            bool highlight = Highlight;

            Selected = false;
            Highlight = false;

            ButtonEdit.Text = Pattern.Name;
            // The pattern's stored colour is turned into a SharpDepend Color and then into a
            // Xamarin colour before it reaches the button.
            ButtonEdit.ZBackgroundColor = XamarinFormsHelper.GetColor(new SharpDepend.Datatypes.Color(Pattern.Color));

            RefreshAutoColoring();

            Selected = selected;
            Highlight = highlight;
        }


        private void ButtonEdit_Clicked(object sender, System.EventArgs e)
        {
            // Selection is made by assigning the controller's property. The row does not change
            // its own Selected flag here.
            mApplication.Core.ZSController.SelectedPattern = Pattern;
        }

        private void ButtonRemove_Clicked(object sender, System.EventArgs e)
        {
            // Only the controller is asked to remove the pattern, with false as its flag. This
            // handler does not take the row out of its parent.
            mApplication.Core.ZSController.RemovePattern(Pattern, false);
        }
    }
}
