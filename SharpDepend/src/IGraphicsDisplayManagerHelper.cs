/*
 * Returns the first available device whose DeviceName equals the given name exactly and
 * case-sensitively, or null when none matches.
 */
namespace SharpDepend {
    public static class IGraphicsDisplayManagerHelper {
        public static GraphicDevice Find(this IGraphicsDisplayManager gdm, string byName) {
            foreach (GraphicDevice device in gdm.AvailableDevices) {
                if (device.DeviceName.Equals(byName))
                    return device;
            }
            return null;
        }
    }
}
