using System;
using SoundEngine3.Internal;

namespace SoundEngine3.DspPlugins
{
    /// <summary>
    /// Base for one plugin format. Its context and owner are set by
    /// BaseDspPluginCollectionManager.AddPlugin.
    /// </summary>
    public abstract class BaseDspPluginManager : InternalManagerLazy, IPlugin<BaseDspPluginCollectionManager>
    {
        #region Variables

        private BaseDspPluginCollectionManager mPluginOwner;

        #endregion

        #region Properties

        public BaseDspPluginCollectionManager PluginOwner
        {
            get { return mPluginOwner; }
            // Setting the owner is the signal that initialization is done. OnInitialized runs
            // every time this is assigned.
            internal set
            {
                mPluginOwner = value;
                OnInitialized();
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Called after plugin owner have set.
        /// </summary>
        protected virtual void OnInitialized() { }

        /// <summary>
        /// Rescan all plugins and find descriptions.
        /// </summary>
        public abstract void RefreshDspList();

        /// <summary>
        /// Create a new instance of a plugin.
        /// </summary>
        /// <param name="dspPlugin">Plugin description.</param>
        protected abstract BaseDspPluginInstance OnCreateDspInstance(DspPluginInfo dspPlugin);

        /// <summary>
        /// The plugin instance is going to be removed from the project. This plugin should clear all references to the dsp instance.
        /// </summary>
        protected abstract void OnRemovedDspInstance(BaseDspPluginInstance dsp);

        /// <summary>
        /// Invoked whenever a plugin is asked to be shown.
        /// </summary>
        /// <param name="application">Current app that requested the plugin to show.</param>
        /// <param name="dspPluginInstance">The plugin that should be drawn.</param>
        /// <returns><see cref="BaseDspPluginInstanceHostWindow"/> of the newly instantiated Gui.</returns>
        protected abstract BaseDspPluginInstanceHostWindow OnShowDspPluginInstance(object application, BaseDspPluginInstance dspPluginInstance);

        #endregion

        #region Internal API (calls from device manager)

        internal BaseDspPluginInstance CreateDspInstance(DspPluginInfo dspPlugin)
        {
            return OnCreateDspInstance(dspPlugin);
        }

        internal void RemoveDspInstance(BaseDspPluginInstance dspPlugin)
        {
            OnRemovedDspInstance(dspPlugin);
        }

        internal BaseDspPluginInstanceHostWindow ShowDspPluginInstance(object application, BaseDspPluginInstance dspPluginInstance)
        {
            return OnShowDspPluginInstance(application, dspPluginInstance);
        }

        #endregion

        /// <summary>
        /// Forwards to the owning collection, so these throw if called before the manager is added.
        /// </summary>
        public void Add(DspPluginInfo info) { PluginOwner.AddDspInfo(info); }

        public void Remove(DspPluginInfo info) { PluginOwner.RemoveDspInfo(info); }

        public void Clear() { PluginOwner.ClearDspInfos(); }

        //IDisposable
        public void Dispose() { }

        /// <summary>
        /// Lets a manager claim a DspPluginInfo it built with the public constructors.
        /// </summary>
        public static void SetManager(DspPluginInfo pluginInfo, BaseDspPluginManager manager) { pluginInfo.PluginManager = manager; }
    }
}
