/*
 * Groups several plugin managers. It exposes their managers and plugins, accepts new managers,
 * refreshes the plugin list and selects a current device; the type constraints tie each plugin
 * type to its owner type.
 */
using System;
using System.Collections.Generic;

namespace SoundEngine3.Internal
{
    public interface IPluginCollectionManager<TPluginManagerType, IPluginDeviceType> : IPluginManagerCommon<IPluginDeviceType>, IDisposable where TPluginManagerType : class, IPuginOwner where IPluginDeviceType : IPlugin<TPluginManagerType> 
    {
        IEnumerable<IPluginDeviceType> Plugins { get; }
        IEnumerable<TPluginManagerType> Managers { get; }
        void AddPluginManager(TPluginManagerType pluginManager);
        void RefreshPlugins();
    }
}
