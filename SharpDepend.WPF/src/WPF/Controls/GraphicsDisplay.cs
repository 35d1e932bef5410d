using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using SharpDepend.Classes;
using SharpDepend.Datatypes;

namespace SharpDepend.WPF.Controls
{
    /// <summary>
    /// The WPF surface of a graphics device: the device (a WPF element itself, such as
    /// SoftwareRenderer or OpenGLRenderer) is shown as Content. DeviceLoaded and DeviceUnloaded
    /// follow the control entering and leaving the visual tree, and a device change while loaded.
    /// Textures are kept here so a new device gets every texture the display holds.
    /// </summary>
    public class GraphicsDisplay : UserControl, IGraphicsDisplay, ITouchListener
    {
        private readonly object mLocker = new object();
        private readonly List<Texture> mTextures = new List<Texture>();
        private IGraphicsDevice mGraphicsDevice;
        private bool mLoaded;

        public event Action DeviceLoaded;
        public event Action DeviceUnloaded;

        public event EventHandlerMouseDownAction PointDown;
        public event EventHandlerMouseAction PointMove;
        public event EventHandlerMouseAction PointUp;
        public event EventHandlerMouseAction PointHover;
        public event EventHandlerMouseWheelAction PointWheel;

        public GraphicsDisplay()
        {
            Focusable = true;
            Loaded += GraphicsDisplay_Loaded;
            Unloaded += GraphicsDisplay_Unloaded;
        }

        public object Locker { get { return mLocker; } }

        public IGraphicsDevice GraphicsDevice { get { return mGraphicsDevice; } }

        public bool Ready { get { return mGraphicsDevice != null && mGraphicsDevice.Ready; } }

        public bool Enable
        {
            get { return mGraphicsDevice != null && mGraphicsDevice.Enable; }
            set { if (mGraphicsDevice != null) mGraphicsDevice.Enable = value; }
        }

        public bool RenderTextures
        {
            get { return mGraphicsDevice != null && mGraphicsDevice.RenderTextures; }
            set { if (mGraphicsDevice != null) mGraphicsDevice.RenderTextures = value; }
        }

        /// <summary>
        /// A device made by the caller (GraphicsDisplayManager.CreateDevice) that replaces the one
        /// the display manager gave this display.
        /// </summary>
        public IGraphicsDevice ManualGraphicsDevice
        {
            get { return mGraphicsDevice; }
            set
            {
                GraphicsDeviceChanged(value);
                if (value != null)
                    value.Initialize(this);
            }
        }

        private void GraphicsDisplay_Loaded(object sender, RoutedEventArgs e)
        {
            if (!mLoaded && mGraphicsDevice != null)
            {
                mLoaded = true;
                DeviceLoaded?.Invoke();
            }
        }

        private void GraphicsDisplay_Unloaded(object sender, RoutedEventArgs e)
        {
            if (mLoaded)
            {
                mLoaded = false;
                DeviceUnloaded?.Invoke();
            }
        }

        /// <summary>
        /// The old device is unloaded and disposed, the new one gets the display's textures and
        /// its place as Content. Called before the new device is initialized with this display.
        /// </summary>
        public void GraphicsDeviceChanged(IGraphicsDevice device)
        {
            bool wasLoaded = mLoaded;
            IGraphicsDevice oldDevice = mGraphicsDevice;
            if (oldDevice != null)
            {
                GraphicsDisplay_Unloaded(this, null);
                oldDevice.DisposeDevice();
            }
            lock (mLocker)
            {
                mGraphicsDevice = device;
                Content = device as UIElement;
                if (device != null)
                {
                    foreach (Texture texture in mTextures)
                        device.RegisterTexture(texture);
                }
            }
            if (device != null && (wasLoaded || IsLoaded))
                GraphicsDisplay_Loaded(this, null);
        }

        public void RegisterTexture(Texture texture)
        {
            lock (mLocker)
            {
                mTextures.Add(texture);
                if (mGraphicsDevice != null)
                    mGraphicsDevice.RegisterTexture(texture);
            }
        }

        public void UnregisterTexture(Texture texture)
        {
            lock (mLocker)
            {
                mTextures.Remove(texture);
                if (mGraphicsDevice != null)
                    mGraphicsDevice.UnregisterTexture(texture);
            }
        }

        public bool ContainsTexture(Texture texture)
        {
            return mTextures.Contains(texture);
        }

        public bool OnMouseDown(ref TouchLocation location, int id, int touchCount)
        {
            Focus();
            EventHandlerMouseDownAction pointDown = PointDown;
            return pointDown != null && pointDown(ref location, id, touchCount);
        }

        public void OnMouseMove(ref TouchLocation location, int id, int touchCount)
        {
            PointMove?.Invoke(ref location, id, touchCount);
        }

        public void OnMouseUp(ref TouchLocation location, int id, int touchCount)
        {
            PointUp?.Invoke(ref location, id, touchCount);
        }

        public void OnMouseHover(ref TouchLocation location, int id, int touchCount)
        {
            PointHover?.Invoke(ref location, id, touchCount);
        }

        public void OnMouseWheel(ref TouchLocation location)
        {
            PointWheel?.Invoke(ref location);
        }
    }
}
