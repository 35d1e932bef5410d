using System;
using System.Collections.Generic;

namespace SharpDepend.Android
{
    /// <summary>
    /// Keeps the registered device types and every display it has set up, so that a device change
    /// can be applied to all of them. The software renderer (SoftwareRenderer) is the device this
    /// platform starts with.
    /// </summary>
    internal class GraphicsDisplayManager : IGraphicsDisplayManager
    {
        private List<GraphicDevice> mAvailableDevices;
        private List<IGraphicsDisplay> mUsedDisplays;
        public GraphicDevice CurrentUsingDevice { get; private set; }

        public GraphicsDisplayManager()
        {
            mAvailableDevices = new List<GraphicDevice>();
            mUsedDisplays = new List<IGraphicsDisplay>();
            CurrentUsingDevice = new GraphicDevice(typeof(SoftwareRenderer), "Software");
            mAvailableDevices.Add(CurrentUsingDevice);
        }

        /// <summary>
        /// A device type takes a public parameterless constructor, or the initial width and height
        /// (as BuiltInGraphicsHost does), made 0 by 0; the display gives it its view's size.
        /// </summary>
        public IGraphicsDevice CreateDevice(GraphicDevice device)
        {
            Type type = device.GraphicsDeviceType;
            IGraphicsDevice newDevice = type.GetConstructor(Type.EmptyTypes) != null
                ? (IGraphicsDevice)Activator.CreateInstance(type)
                : (IGraphicsDevice)Activator.CreateInstance(type, 0, 0);
            newDevice.Enable = true;
            return newDevice;
        }

        public void SetupDisplay(IGraphicsDisplay display)
        {
            mUsedDisplays.Add(display);
            IGraphicsDevice device = CreateDevice(CurrentUsingDevice);
            display.GraphicsDeviceChanged(device);
            device.Initialize(display);
        }

        public IGraphicsDisplay CreateGraphicsDisplay()
        {
            IGraphicsDisplay display = new GraphicsDisplay(Manager.Context);
            SetupDisplay(display);
            return display;
        }

        /// <summary>
        /// A display that draws through the given device instead of one of the current type.
        /// </summary>
        public IGraphicsDisplay CreateGraphicsDisplay(IGraphicsDevice graphicsDevice)
        {
            IGraphicsDisplay display = new GraphicsDisplay(Manager.Context);
            mUsedDisplays.Add(display);
            display.GraphicsDeviceChanged(graphicsDevice);
            graphicsDevice.Initialize(display);
            return display;
        }

        public void SetGraphicsDevice(GraphicDevice device)
        {
            if (device == null)
                throw new NullReferenceException("device");
            if (!mAvailableDevices.Contains(device))
                throw new Exception("Device " + device + " must be added before to be used.");
            CurrentUsingDevice = device;
            foreach (IGraphicsDisplay display in mUsedDisplays)
            {
                IGraphicsDevice newDevice = CreateDevice(CurrentUsingDevice);
                display.GraphicsDeviceChanged(newDevice);
                newDevice.Initialize(display);
            }
        }

        public void AddDevice(GraphicDevice device)
        {
            if (device == null)
                throw new NullReferenceException("device");
            if (mAvailableDevices.Contains(device))
                throw new Exception("Device " + device + " already exist.");
            mAvailableDevices.Add(device);
        }

        public IEnumerable<GraphicDevice> AvailableDevices { get { return mAvailableDevices; } }

        public IEnumerable<IGraphicsDisplay> GraphicsDisplaysInUse { get { return mUsedDisplays; } }

        /// <summary>
        /// The display passed in must also implement ITouchListener, or the cast throws.
        /// </summary>
        public void AddMultitouch(IGraphicsDisplay display)
        {
            IMultiTouch touch = SharpDepend.Manager.MultiTouch.CreateMultiTouch(display);
            Classes.TouchManager.Instance.RegisterTouchListener((Classes.ITouchListener)display, (Classes.ITouchControl)touch);
        }
    }
}
