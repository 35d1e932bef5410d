/*
 * Disposable plugin that exposes the manager that owns it.
 */
using System;

namespace SoundEngine3.Internal
{
    public interface IPlugin<TPluginManagerType> : IDisposable
    {
        TPluginManagerType PluginOwner { get; }
    }
}
