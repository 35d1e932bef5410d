/*
 * Single plugin manager: it lists and adds plugins and, through IPluginManagerCommon, tracks the
 * current device.
 */
using System;
using System.Collections.Generic;

namespace SoundEngine3.Internal
{
    public interface IPluginManager<TPluginManagerType, IPluginDeviceType> : IPluginManagerCommon<IPluginDeviceType>, IDisposable where TPluginManagerType : class, IPuginOwner where IPluginDeviceType : IPlugin<TPluginManagerType>
    {
        IEnumerable<IPluginDeviceType> Plugins { get; }
        void AddPlugin(IPluginDeviceType plugin);
    }
}
