/*
 * A touch colour picker drawn on its own software-rendered display. The constructor sets up the
 * display and device, turns on pointer handling and calls Invalidate, which fills a texture with a
 * four-corner colour gradient and renders it. Each touch moves an orange crosshair to the touched
 * point, works out that pixel's colour with the same gradient formula and raises ColorChanged.
 * Invalidate runs again whenever the device resolution changes.
 */
using System;
using System.Linq;
using SharpDepend;
using SharpDepend.Datatypes;

namespace ValraVo.VisualComponents
{
    public class ColorPickerComponent:IVisualComponent
    {
        IGraphicsDisplay mDisplay = null;
        Texture mColorTexture = null;
        Color mCurrentColor;
        SharpDepend.Datatypes.Vector2 mPoint;
        bool mEnabled;

        public IGraphicsDisplay Display { get { return mDisplay; } }

        public ColorPickerComponent()
        {
            SharpDepend.GraphicDevice graphicDevice = SharpDepend.Manager.GraphicsDisplayManager.Find("Software");
            mDisplay = SharpDepend.Manager.GraphicsDisplayManager.CreateGraphicsDisplay();
            SharpDepend.Manager.GraphicsDisplayManager.AddMultitouch(mDisplay);
            mDisplay.ManualGraphicsDevice = SharpDepend.Manager.GraphicsDisplayManager.CreateDevice(graphicDevice);
            // mEnabled starts false, so this assignment goes through the setter's subscribe
            // branch.
            Enabled = true;
            mDisplay.GraphicsDevice.ResolutionChanged += new Action(Invalidate);
            Invalidate();
        }

        /// <summary>
        /// Corner colours for SetColor. Green to red runs across the row at the largest y, and blue
        /// to gray runs across the row at y = 0.
        /// </summary>
        Color[] ColorMap = new Color[] { Color.Red, Color.Green, Color.Blue, Color.Gray };

        

        public void Invalidate()
        {
            // Clamped so that a zero-sized device still gets a 4×4 texture.
            int width = Math.Max(4, mDisplay.GraphicsDevice.RenderWidth);
            int height = Math.Max(4, mDisplay.GraphicsDevice.RenderHeight);
            // The texture is rebuilt and rendered only when the size differs; an unchanged size
            // does nothing.
            if (mColorTexture == null || mColorTexture.Width != width || mColorTexture.Height != height)
            {
                mColorTexture = new Texture(width, height);
                for (int x = 0; x < mColorTexture.Width; x++)
                {
                    for (int y = 0; y < mColorTexture.Height; y++)
                    {
                        // Texture data is row-major, so pixel (x, y) sits at Width*y + x.
                        int textureIndex = mColorTexture.Width * y + x;
                        mColorTexture.Data[textureIndex] = SetColor(x, y).PacketSigned;
                    }
                }
                Render();
            }
        }

        bool MDisplay_PointDown(ref TouchLocation location, int id, int touchCount)
        {
            UpdateColor(location);
            return false;
        }

        void MDisplay_PointMove(ref TouchLocation location, int id, int touchCount)
        {
            UpdateColor(location);
        }

        void MDisplay_PointUp(ref TouchLocation location, int id, int touchCount)
        {
            UpdateColor(location);
        }

        void UpdateColor(TouchLocation location)
        {
            // The touch point is used directly as a pixel coordinate, which matches the texture
            // because the texture is sized to the render area.
            mPoint.X = location.X;
            mPoint.Y = location.Y;
            Color color = SetColor((int)location.X, (int)location.Y);
            if (ColorChanged != null)
            {
                ColorChanged(color);
            }
            Render();
        }
        
        public event Action<Color> ColorChanged;

        public Color CurrentColor
        {
            get
            {
                return mCurrentColor;
            }
            set
            {
                // Moves the marker via GetIndex and GetPixelPosition but does not call Render.
                mCurrentColor = value;
                int index = GetIndex(value);
                int x, y;
                GetPixelPosition(index, out x, out y);
                mPoint.X = x;
                mPoint.Y = y;
            }
        }

        public bool Enabled
        {
            get
            {
                return mEnabled;
            }
            set
            {
                // This guard stops the handlers being subscribed twice. Removing them with new
                // delegate objects still works because delegates compare equal by target and
                // method.
                if (mEnabled != value)
                {
                    if (value)
                    {
                        mDisplay.PointDown += new SharpDepend.Classes.EventHandlerMouseDownAction(MDisplay_PointDown);
                        mDisplay.PointMove += new SharpDepend.Classes.EventHandlerMouseAction(MDisplay_PointMove);
                        mDisplay.PointUp += new SharpDepend.Classes.EventHandlerMouseAction(MDisplay_PointUp);
                    }
                    else
                    {
                        mDisplay.PointDown -= new SharpDepend.Classes.EventHandlerMouseDownAction(MDisplay_PointDown);
                        mDisplay.PointMove -= new SharpDepend.Classes.EventHandlerMouseAction(MDisplay_PointMove);
                        mDisplay.PointUp -= new SharpDepend.Classes.EventHandlerMouseAction(MDisplay_PointUp);
                    }
                    mEnabled = value;
                }
            }
        }

        int GetIndex(Color color)
        {
            return 0;
        }

        /// <summary>
        /// Bilinear blend. For a width of 200 and x = 50, r = 0.25, so up = 0.25 red + 0.75 green
        /// and down = 0.25 gray + 0.75 blue. At y = 0, g = 0, so the result is all down, and it
        /// moves toward up as y grows.
        /// </summary>
        Color SetColor(int x, int y)
        {

            double r = (double)x / mColorTexture.Width;
            double r_ = 1 - r;
            Color up = ColorMap[0] * r + ColorMap[1] * r_;
            Color down = ColorMap[3] * r + ColorMap[2] * r_;
            double g = (double)y / mColorTexture.Height;
            double g_ = 1 - g;
            Color result =(up * g + down * g_).Normalized;
            return result;
        }

        void GetPixelPosition(int index, out int x, out int y)
        {
            x = index % mColorTexture.Width;
            y = index / mColorTexture.Height;
        }

        /// <summary>
        /// Draws the gradient stretched over the whole render area, then two orange bars crossing
        /// at mPoint: one 20×2 horizontal and one 2×20 vertical.
        /// </summary>
        void Render()
        {
            IGraphicsDevice device = mDisplay.GraphicsDevice;
            device.BeginRender();
            GraphicsDeviceHelper.Draw(device, new Vector4(0, 0, device.RenderWidth, device.RenderHeight),
                Color.White, mColorTexture);
            Vector4 vec4 = new Vector4();
            vec4.X1 = mPoint.X - 10;
            vec4.X2 = mPoint.X + 10;
            vec4.Y1 = mPoint.Y - 1;
            vec4.Y2 = mPoint.Y + 1;
            GraphicsDeviceHelper.Draw(device, vec4, Color.Orange);
            vec4.X1 = mPoint.X - 1;
            vec4.X2 = mPoint.X + 1;
            vec4.Y1 = mPoint.Y - 10;
            vec4.Y2 = mPoint.Y + 10;
            GraphicsDeviceHelper.Draw(device, vec4, Color.Orange);
            device.EndRender();
        }
    }

    public class VisualComponentsManager
    {
        public ColorPickerComponent CreateColorPicker()
        {
            ColorPickerComponent cpc = new ColorPickerComponent();
            return cpc;
        }
    }
}
