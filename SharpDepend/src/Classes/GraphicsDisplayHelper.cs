/*
 * Extension that creates a device from the first available entry whose name equals deviceName
 * exactly, case included, and returns null when none matches.
 */
namespace SharpDepend.Classes
{
    public static class GraphicsDisplayHelper
    {
        public static IGraphicsDevice CreateGraphic(this IGraphicsDisplayManager _manager, string deviceName)
        {
            foreach (var device in _manager.AvailableDevices)
            {
                if (device.DeviceName.Equals(deviceName))
                {
                    return _manager.CreateDevice(device);
                }
            }
            return null;
        }
    }
}
