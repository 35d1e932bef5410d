/*
 * Pairs a graphics device implementation type with a display name. ToString returns that name, so
 * lists and logs show the device by its name.
 */
using System;

namespace SharpDepend {
    public sealed class GraphicDevice {
        public Type GraphicsDeviceType { get; private set; }
        public string DeviceName { get; private set; }

        public GraphicDevice(Type graphicsDeviceType, string deviceName) {
            GraphicsDeviceType = graphicsDeviceType;
            DeviceName = deviceName;
        }
        public override string ToString() {
            return DeviceName;
        }
    }
}
