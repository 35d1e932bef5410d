/*
 * Wraps another graphics display manager and adds devices that are Xamarin.Forms elements, which
 * it keeps in its own list. Each display it creates wraps one from the inner manager in a
 * NativeGraphicsDisplay and is recorded as in use. SetGraphicsDevice picks between the two sides.
 * A local device becomes current, and every recorded display gets a new device built by the inner
 * manager's CreateDevice. Any other device clears the local choice and goes to the inner manager.
 * CurrentUsingDevice returns the local device if one is set, and otherwise the inner manager's
 * device.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SharpDepend.XamarinForms.Controls;

namespace SharpDepend.XamarinForms
{
    public class GraphicsDisplayManager : IGraphicsDisplayManager
    {
        readonly IGraphicsDisplayManager mGraphicsDisplayManager;

        /// <summary>
        /// Holds only the devices added as Xamarin.Forms elements. These are never passed to the
        /// inner manager.
        /// </summary>
        List<GraphicDevice> mXamarinFormsGraphicsDevices;
        /// <summary>
        /// A scratch list that AvailableDevices refills on every read.
        /// </summary>
        List<GraphicDevice> mDevices;
        /// <summary>
        /// Every display created here is added and none is ever removed.
        /// </summary>
        List<IGraphicsDisplay> mUsedDisplays;

        GraphicDevice mCurrentUsingDevice;

        public GraphicDevice CurrentUsingDevice
        {
            get
            {
                if (mCurrentUsingDevice != null)
                    return mCurrentUsingDevice;
                return mGraphicsDisplayManager.CurrentUsingDevice;
            }
        }

        public GraphicsDisplayManager(IGraphicsDisplayManager graphicsDisplayManager)
        {
            mXamarinFormsGraphicsDevices = new List<GraphicDevice>();
            mUsedDisplays = new List<IGraphicsDisplay>();
            mDevices = new List<GraphicDevice>();
            mGraphicsDisplayManager = graphicsDisplayManager;
        }

        public IGraphicsDisplay CreateGraphicsDisplay()
        {
            var ret = new NativeGraphicsDisplay(mGraphicsDisplayManager.CreateGraphicsDisplay());
            SetupDisplay(ret);
            return ret;
        }

        public IGraphicsDisplay CreateGraphicsDisplay(IGraphicsDevice graphicsDevice)
        {
            var ret = new NativeGraphicsDisplay(mGraphicsDisplayManager.CreateGraphicsDisplay(graphicsDevice));
            SetupDisplay(ret);
            return ret;
        }

        public void SetGraphicsDevice(GraphicDevice device)
        {
            if (device == null)
            {
                throw new NullReferenceException("device");
            }
            // The device must be known to either side. For example, a device added with
            // isXamarinFormsElement false is found through the inner manager's list.
            if (!AvailableDevices.Contains(device))
            {
                throw new Exception("Device " + device + " must be added before to be used.");
            }
            if (mXamarinFormsGraphicsDevices.Contains(device))
            {
                mCurrentUsingDevice = device;
                foreach (var graphicsDisplayInUse in GraphicsDisplaysInUse)
                {
                    // CreateDevice runs once per display, so each display gets its own device
                    // object built from the same descriptor.
                    graphicsDisplayInUse.GraphicsDeviceChanged(CreateDevice(mCurrentUsingDevice));
                }
            }
            else
            {
                // Clearing this makes CurrentUsingDevice report whatever the inner manager now
                // uses.
                mCurrentUsingDevice = null;
                mGraphicsDisplayManager.SetGraphicsDevice(device);
            }
        }

        public void AddDevice(GraphicDevice device)
        {
            // The one-argument overload treats the device as a Xamarin.Forms element.
            AddDevice(device, true);
        }

        public void AddDevice(GraphicDevice device, bool isXamarinFormsElement)
        {
            if (isXamarinFormsElement)
            {
                mXamarinFormsGraphicsDevices.Add(device);
                return;
            }
            mGraphicsDisplayManager.AddDevice(device);
        }

        public IEnumerable<GraphicDevice> AvailableDevices
        {
            get 
            {
                // The same list is cleared and refilled on each read, so an enumeration taken
                // earlier changes under the caller. Inner devices come first, then the local ones.
                mDevices.Clear();
                mDevices.AddRange(mGraphicsDisplayManager.AvailableDevices);
                mDevices.AddRange(mXamarinFormsGraphicsDevices);
                return mDevices;
            }
        }

        public void SetupDisplay(IGraphicsDisplay display)
        {
            mUsedDisplays.Add(display);
        }

        public void AddMultitouch(IGraphicsDisplay display)
        {
            mGraphicsDisplayManager.AddMultitouch(display);
        }

        public IGraphicsDevice CreateDevice(GraphicDevice device)
        {
            return mGraphicsDisplayManager.CreateDevice(device);
        }

        public IEnumerable<IGraphicsDisplay> GraphicsDisplaysInUse
        {
            get 
            {
                // Returns a copy, so callers cannot change the recorded set, and device switches
                // do not see displays added afterwards.
                var ret = new List<IGraphicsDisplay>();
                ret.AddRange(mUsedDisplays);
                return ret;
            }
        }
    }
}
