/*
 * Holds the current plugin device and sets a new one.
 */
namespace SoundEngine3.Internal
{
    public interface IPluginManagerCommon<IPluginDeviceType>
    {
        IPluginDeviceType CurrentDevice { get; }
        void SetPluginDevice(IPluginDeviceType plugin);
    }
}
