using System.Linq;
using SharpDepend.Datatypes;
using ValraVo.Graphics;
using ValraVo.Graphics.Components;
using ValraVo.Graphics.GUI;
using Xunit;

namespace ValraVo.Tests.Gui
{
    /// <summary>
    /// The GUI engine as a page control drives it: a BasicGuiManager on a display, the display's
    /// pointer events handed to it, and each frame BeginRender, Draw, EndRender.
    /// </summary>
    [Collection("SoundEngine")]
    public class GuiEngineTests
    {
        const int Red = unchecked((int)0xFFFF0000), Green = unchecked((int)0xFF00FF00), Blue = unchecked((int)0xFF0000FF);
        const int White = -1, Black = unchecked((int)0xFF000000), SliderButton = unchecked((int)0xFF7F7F7F);

        static BasicGuiManager NewGui(HeadlessDisplay display)
        {
            var gui = new BasicGuiManager(display);
            gui.MainPanel.BackgroundColor = Color.Black;
            display.PointDown += gui.OnMouseDown;
            display.PointMove += gui.OnMouseMove;
            display.PointUp += gui.OnMouseUp;
            return gui;
        }

        static T Add<T>(BasicGuiManager gui, T panel, double x, double y, double width, double height, Color color) where T : Panel
        {
            panel.X = x; panel.Y = y; panel.Width = width; panel.Height = height;
            panel.BackgroundColor = color;
            gui.MainPanel.AddComponent(panel);
            return panel;
        }

        /// <summary>An upright slider whose button is 20% of its height, as a UI file sets it.</summary>
        static Slider NewSlider(BasicGuiManager gui, double min, double max)
        {
            var slider = new Slider(gui) { MinValue = min, MaxValue = max };
            DefinedProperties.Parse(slider, "Slider height", "20");
            return slider;
        }

        static void Frame(HeadlessDisplay display, BasicGuiManager gui)
        {
            display.Host.BeginRender();
            gui.Draw(display.Host);
            display.Host.EndRender();
        }

        /// <summary>Saving a layout, as the module UI editor does, leaves a frame panel's border its colour.</summary>
        [Fact]
        public void SavedFramePanelKeepsItsBorderColour()
        {
            var display = new HeadlessDisplay(64, 64);
            var gui = NewGui(display);
            var frame = Add(gui, new FramePanel(gui), 8, 8, 40, 40, Color.Blue);
            frame.SetBorderColor(Color.Red);

            gui.Save(frame, new global::SharpDepend.Storage.CustomNode());
            Frame(display, gui);

            Assert.Equal(Red, display.Pixel(20, 8));
        }

        [Fact]
        public void PanelTreeDrawsEachComponentWhereItsLayoutPutsIt()
        {
            var display = new HeadlessDisplay(200, 200);
            var gui = NewGui(display);
            Add(gui, new Label(gui) { Text = "Hi" }, 0, 0, 100, 20, Color.Red);
            Add(gui, new Button(gui), 100, 0, 100, 40, Color.Green);
            var list = Add(gui, new Listbox(gui), 0, 100, 100, 100, Color.Blue);
            list.AddItem(new ListboxItem(gui, "one", 1));
            list.AddItem(new ListboxItem(gui, "two", 2));
            list.SelectIndex(1);
            Add(gui, NewSlider(gui, 0, 1), 100, 100, 40, 100, Color.White);

            Frame(display, gui);

            Assert.Equal(Red, display.Pixel(50, 10));
            Assert.Equal(Black, display.Pixel(50, 30));
            Assert.Equal(Green, display.Pixel(150, 30));
            Assert.Equal(Black, display.Pixel(150, 50));
            // Items are 35 high: the selector tints the second one, rows 135..169.
            Assert.Equal(Blue, display.Pixel(50, 120));
            Assert.NotEqual(Blue, display.Pixel(50, 150));
            Assert.Equal(Blue, display.Pixel(50, 180));
            // Value 0 puts the slider's button at the bottom.
            Assert.Equal(White, display.Pixel(120, 120));
            Assert.Equal(SliderButton, display.Pixel(120, 190));
            Assert.Equal(Black, display.Pixel(170, 150));
        }

        [Fact]
        public void PressAndReleaseClicksTheButtonAndDraggingMovesTheSlider()
        {
            var display = new HeadlessDisplay(200, 200);
            var gui = NewGui(display);
            var button = Add(gui, new Button(gui), 100, 0, 100, 40, Color.Green);
            var slider = Add(gui, NewSlider(gui, 0, 1), 100, 100, 40, 100, Color.White);
            int clicks = 0, longClicks = 0;
            button.OnClicked += (sender, x, y, id) => clicks++;
            slider.OnLongClick += (sender, x, y, id) => longClicks++;
            Frame(display, gui);

            display.Press(150, 20);
            display.Release(150, 20);
            display.Press(150, 20);
            display.Release(150, 80);
            // The button is 80 px of travel: dragging it up 40 px moves it half the range.
            display.Press(120, 190);
            display.Move(120, 150);
            display.Release(120, 150);
            // A steady hold on the slider's button, away from where the drag ended, is a long click.
            Frame(display, gui);
            display.Press(135, 150);
            for (int i = 0; i < 70; i++)
                Frame(display, gui);
            display.Release(135, 150);
            // Enabling a button that is enabled keeps its text colour.
            button.Label.Text = "H";
            button.SetTextColor(Color.Red);
            button.SetEnable(true);
            Frame(display, gui);

            Assert.Equal(Color.Red, button.Label.GetParts().OfType<Panel>().First(text => text.Visible).BackgroundColor);
            Assert.Equal(1, clicks);
            Assert.Equal(1, longClicks);
            Assert.Equal(0.5, slider.Value, 3);
        }

        [Theory]
        [InlineData(-1, 1, 0)]
        [InlineData(10, 20, 15)]
        public void SliderButtonSitsWhereTheValueLiesInItsRange(double min, double max, double value)
        {
            var display = new HeadlessDisplay(200, 200);
            var gui = NewGui(display);
            var slider = Add(gui, NewSlider(gui, min, max), 0, 0, 40, 100, Color.White);
            slider.Value = value;

            Frame(display, gui);

            Assert.Equal(White, display.Pixel(20, 30));
            Assert.Equal(SliderButton, display.Pixel(20, 50));
            Assert.Equal(White, display.Pixel(20, 70));
        }
    }
}
