/*
 * Keeps a registry of graphics device types and a list of every display it has created or set up.
 * Each display gets its own device instance, made by reflection from the currently selected type.
 * Switching the type with SetGraphicsDevice hands every tracked display a fresh device. A device
 * type must be added with AddDevice and selected with SetGraphicsDevice before the parameterless
 * CreateGraphicsDisplay is used, because CurrentUsingDevice starts as null. Displays are never
 * removed from the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Interop;

namespace SharpDepend.WPF
{
    internal class GraphicsDisplayManager : IGraphicsDisplayManager
    {
        private List<GraphicDevice> mAvailableDevices;
        private List<IGraphicsDisplay> mUsedDisplays;
        public GraphicDevice CurrentUsingDevice { get; private set; }

        public GraphicsDisplayManager()
        {
            mAvailableDevices = new List<GraphicDevice>();
            mUsedDisplays = new List<IGraphicsDisplay>();
            CurrentUsingDevice = null;
        }

        public IGraphicsDevice CreateDevice(GraphicDevice device)
        {
            // The device type needs a public parameterless constructor and must implement
            // IGraphicsDevice, otherwise creation or the cast throws.
            IGraphicsDevice newDevice = (IGraphicsDevice)Activator.CreateInstance(device.GraphicsDeviceType);
            newDevice.Enable = true;
            return newDevice;
        }

        public void SetupDisplay(IGraphicsDisplay display)
        {
            mUsedDisplays.Add(display);
            // The display is attached to the new device before Initialize is called with that
            // display.
            IGraphicsDevice device = CreateDevice(CurrentUsingDevice);
            display.GraphicsDeviceChanged(device);
            device.Initialize(display);
        }

        public IGraphicsDisplay CreateGraphicsDisplay()
        {
            IGraphicsDisplay display = new Controls.GraphicsDisplay();
            SetupDisplay(display);
            return display;
        }

        /// <summary>
        /// A display that draws through the given device instead of one of the current type.
        /// </summary>
        public IGraphicsDisplay CreateGraphicsDisplay(IGraphicsDevice graphicsDevice)
        {
            IGraphicsDisplay display = new Controls.GraphicsDisplay();
            // Because the display is tracked, a later SetGraphicsDevice replaces the supplied
            // device with one of the current type.
            mUsedDisplays.Add(display);
            display.GraphicsDeviceChanged(graphicsDevice);
            graphicsDevice.Initialize(display);
            return display;
        }

        public void SetGraphicsDevice(GraphicDevice device)
        {
            if (device == null)
                throw new NullReferenceException("device");
            // Membership uses GraphicDevice equality, so only entries registered through AddDevice
            // can be selected.
            if (!mAvailableDevices.Contains(device))
                throw new Exception("Device " + device + " must be added before to be used.");// Exception message
            CurrentUsingDevice = device;
            // Every tracked display gets its own new instance; the manager keeps no reference to
            // the replaced devices.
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
            // Duplicates are rejected, so each device type appears once in the list.
            if (mAvailableDevices.Contains(device))
                throw new Exception("Device " + device + " already exist.");// Exception message
            mAvailableDevices.Add(device);
        }

        /// <summary>
        /// Returns the live list, not a copy.
        /// </summary>
        public IEnumerable<GraphicDevice> AvailableDevices { get { return mAvailableDevices; } }

        public IEnumerable<IGraphicsDisplay> GraphicsDisplaysInUse { get { return mUsedDisplays; } }

        public void AddMultitouch(IGraphicsDisplay display)
        {
            // The display must also implement ITouchListener and the created touch object
            // ITouchControl, or the casts throw.
            IMultiTouch touch = SharpDepend.Manager.MultiTouch.CreateMultiTouch(display);
            Classes.TouchManager.Instance.RegisterTouchListener((Classes.ITouchListener)display, (Classes.ITouchControl)touch);
        }
    }
}
