/*
 * Presents the graphics devices known to SharpDepend's GraphicsDisplayManager as plugins of a
 * GraphicsManager. GraphicDeviceWrapped is a value that pairs the managing GraphicsManager with
 * one device. GraphicsManager lists every available device in fresh wrappers and registers new
 * devices. It also switches the active device under the sound engine's render lock, recording the
 * wrapper it switched to in CurrentDevice.
 */
using System.Collections.Generic;
using SharpDepend;
using static SharpDepend.Manager;
using SharpDepend.Classes.ProfileredDatatypes.Collections.Generic;
using SoundEngine3;
using SoundEngine3.Internal;

namespace ValraVo.Graphics.Manager
{
    /// <summary>
    /// A default instance has no owner and no device.
    /// </summary>
    public struct GraphicDeviceWrapped : IPlugin<GraphicsManager>
    {
        private GraphicsManager mPluginOwner;
        public GraphicsManager PluginOwner
        {
            get
            {
                return mPluginOwner;
            }
        }

        private GraphicDevice mGraphicDevice;
        public GraphicDevice GraphicDevice
        {
            get
            {
                return mGraphicDevice;
            }
        }

        public GraphicDeviceWrapped(GraphicsManager pluginOwner, GraphicDevice graphicDevice)
        {
            mPluginOwner = pluginOwner;
            mGraphicDevice = graphicDevice;
        }

        public override string ToString()
        {
            // Falls back to "NULL" for a wrapper without a device, such as a default instance.
            if (mGraphicDevice != null)
                return mGraphicDevice.DeviceName;
            return "NULL";
        }

        public void Dispose()
        {
        }

        public override bool Equals(object other)
        {
            if (other is GraphicDeviceWrapped)
            {
                GraphicDeviceWrapped device = (GraphicDeviceWrapped)other;
                // Two wrappers are equal only when both the owner and the device compare equal
                // with ==.
                return device.mPluginOwner == mPluginOwner && device.mGraphicDevice == mGraphicDevice;
            }
            return false;
        }
    }

    public class GraphicsManager : IPluginManager<GraphicsManager, GraphicDeviceWrapped>, IPuginOwner
    {
        private IValraVoApplication mApplication;
        public string Name
        {
            get
            {
                return "Graphics Collection Manager";
            }
        }

        public IEnumerable<GraphicDeviceWrapped> Plugins
        {
            get
            {
                // A new list with new wrappers is built on every read, so each enumeration
                // reflects the devices available at that moment.
                PList<GraphicDeviceWrapped> list = new PList<GraphicDeviceWrapped>("GraphicDeviceWrapped list", this);

                foreach (var p in GraphicsDisplayManager.AvailableDevices)
                    ((List<GraphicDeviceWrapped>)list).Add(new GraphicDeviceWrapped(this, p));
                return list;
            }
        }

        public GraphicDeviceWrapped CurrentDevice { get; private set; }

        public GraphicsManager(IValraVoApplication application)
        {
            mApplication = application;
        }

        public void AddPlugin(GraphicDeviceWrapped device)
        {
            // Registers the device without making it the current one.
            GraphicsDisplayManager.AddDevice(device.GraphicDevice);
        }

        public void SetPluginDevice(GraphicDeviceWrapped device)
        {
            // Holding SoundEngine.RenderLocker keeps the device switch from overlapping any code
            // that holds the same lock.
            lock (SoundEngine3.SoundEngine.RenderLocker)
            {
                GraphicsDisplayManager.SetGraphicsDevice(device.GraphicDevice);
            }
            // Set after the switch, so an exception from SetGraphicsDevice leaves CurrentDevice
            // unchanged.
            CurrentDevice = device;
        }

        /// <summary>
        /// Uses the first available device. A null first device raises PrireNexHostException
        /// instead of switching to nothing.
        /// </summary>
        public void SetFirstPluginDevice()
        {
            using (var enu = SharpDepend.Manager.GraphicsDisplayManager.AvailableDevices.GetEnumerator())
            {
                enu.MoveNext();
                var device = enu.Current;
                if (device == null)
                    throw new PrireNexHostException("No graphics API plugin found.");
                SetPluginDevice(new GraphicDeviceWrapped(this, device));
            }
        }

        public void SetDefaultPluginDevice()
        {
            // Wraps the device already in use and sets it again, so CurrentDevice matches it.
            SetPluginDevice(new GraphicDeviceWrapped(this, GraphicsDisplayManager.CurrentUsingDevice));
        }


        public void Dispose()
        {
        }
    }
}
