/*
 * Groups several DSP plugin managers behind one interface. It collects the plugin descriptions
 * they report into separate effect and synthesizer lists, and it creates or removes plugin
 * instances through the manager recorded on each description. While doing so it registers each
 * instance in the engine's DSP list and identity manager, and it tracks the host windows that are
 * open. Managers must be registered with AddPlugin before RefreshDspList. A rescan first clears
 * every description list, then each manager re-adds its descriptions through its Add method, which
 * calls AddDspInfo. Creation, removal and rescans all run under SoundEngineContext.SoundLocker.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using SoundEngine3.AudioContent;
using SoundEngine3.Internal;

namespace SoundEngine3.DspPlugins
{
    public class BaseDspPluginCollectionManager : InternalManager, IPluginManager<BaseDspPluginCollectionManager, BaseDspPluginManager>, IPuginOwner
    {
        #region Variables
        /// <summary>
        /// Host windows opened through ShowDspPluginInstance; an entry leaves this list only when
        /// its window raises OnClosed.
        /// </summary>
        private readonly List<BaseDspPluginInstanceHostWindow> mAllOpenedDspHostWindows;

        /// <summary>
        /// Descriptions split by DspType. AvailableDspSynthesizers and AvailableDspEffects wrap
        /// these lists, so those views always show the current contents.
        /// </summary>
        private readonly List<DspPluginInfo> mAllDspSynthesizers;
        private readonly List<DspPluginInfo> mAllDspEffects;

        /// <summary>
        /// Views over the engine's own used-synthesizer and used-effect lists, wrapped once in the
        /// constructor.
        /// </summary>
        private readonly ReadOnlyCollection<BaseDspPluginInstance> mAllUsedDspSynthesizersReadOnly;
        private readonly ReadOnlyCollection<BaseDspPluginInstance> mAllUsedDspEffectsReadOnly;

        private readonly ReadOnlyCollection<BaseDspPluginInstanceHostWindow> mAllOpenedDspHostWindowsReadOnly;

        /// <summary>
        /// Registered managers, kept in the order AddPlugin received them.
        /// </summary>
        private readonly List<BaseDspPluginManager> mAllPluginManagers;

        /// <summary>
        /// Descriptions grouped per reporting manager; the per-manager list is created when that
        /// manager's first description arrives.
        /// </summary>
        private readonly Dictionary<BaseDspPluginManager, List<DspPluginInfo>> mDspInfos;
        /// <summary>
        /// Flat list of every known description, used to reject duplicates and unknown removals.
        /// </summary>
        private readonly List<DspPluginInfo> mDspInfoList;

        #endregion

        #region Properties

        public string Name { get { return "Dsp Collection Manager"; } }

        /// <summary>
        /// Not supported on this class. Will always return null.
        /// </summary>
        public BaseDspPluginManager CurrentDevice { get { return null; } }

        /// <summary>
        /// Get the manager for managing specific device
        /// </summary>
        public IEnumerable<BaseDspPluginManager> Plugins { get { return mAllPluginManagers; } }

        public ReadOnlyCollection<DspPluginInfo> AvailableDspEffects { get; private set; }

        public ReadOnlyCollection<DspPluginInfo> AvailableDspSynthesizers { get; private set; }

        /// <summary>
        /// Not supported on this class. Will throw <see cref="NotSupportedException"/>
        /// </summary>
        void IPluginManagerCommon<BaseDspPluginManager>.SetPluginDevice(BaseDspPluginManager plugin) { throw new NotSupportedException("Can not set specific dsp device. All devices is always active."); }

        #endregion

        #region Constructors

        public BaseDspPluginCollectionManager(SoundEngine soundEngine) : base(soundEngine.SoundEngineContext)
        {
            mAllPluginManagers = new List<BaseDspPluginManager>(8);
            mDspInfos = new Dictionary<BaseDspPluginManager, List<DspPluginInfo>>();
            mDspInfoList = new List<DspPluginInfo>(128);

            mAllDspEffects = new List<DspPluginInfo>();
            AvailableDspEffects = new ReadOnlyCollection<DspPluginInfo>(mAllDspEffects);

            mAllDspSynthesizers = new List<DspPluginInfo>();
            AvailableDspSynthesizers = new ReadOnlyCollection<DspPluginInfo>(mAllDspSynthesizers);

            mAllOpenedDspHostWindows = new List<BaseDspPluginInstanceHostWindow>(64);

            mAllOpenedDspHostWindowsReadOnly = new ReadOnlyCollection<BaseDspPluginInstanceHostWindow>(mAllOpenedDspHostWindows);
            mAllUsedDspSynthesizersReadOnly = new ReadOnlyCollection<BaseDspPluginInstance>(soundEngine.m_allUsedSynthesizers);
            mAllUsedDspEffectsReadOnly = new ReadOnlyCollection<BaseDspPluginInstance>(soundEngine.m_allUsedEffects);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Searches from the last registered manager to the first, so when several managers are of
        /// type T the most recently added one wins. Returns null when none matches.
        /// </summary>
        public T GetManager<T>() where T : BaseDspPluginManager
        {
            for (var i = mAllPluginManagers.Count - 1; i >= 0; i--)
            {
                if (mAllPluginManagers[i] is T)
                {
                    return (T) mAllPluginManagers[i];
                }
            }

            return default(T);
        }

        /// <summary>
        /// Rescan all plugins and get it's descriptions. Will call <see cref="BaseDspPluginManager.RefreshDspList"/>.
        /// </summary>
        public void RefreshDspList()
        {
            // Clearing first means a manager that reports nothing leaves no stale descriptions
            // behind.
            lock (SoundEngineContext.SoundLocker)
            {
                ClearDspInfos();
                foreach (var plugin in mAllPluginManagers)
                {
                    plugin.RefreshDspList();
                }
            }
        }

        /// <summary>
        /// Create a new instance of a plugin.
        /// </summary>
        /// <param name="dspPlugin">Plugin description.</param>
        /// <exception cref="ArgumentNullException"/> 
        /// <exception cref="SoundEngine3InternalException"/> 
        public BaseDspPluginInstance CreateDspInstance(DspPluginInfo dspPlugin)
        {
            if (dspPlugin == null) throw new ArgumentNullException("dspPlugin");
            lock (SoundEngineContext.SoundLocker)
            {
                // The manager that produced the description builds the instance. The instance then
                // gets the lowest free ID from the engine's identity manager.
                var instance = dspPlugin.PluginManager.CreateDspInstance(dspPlugin);
                SoundEngineContext.SoundEngine.mAllParameterizedAudioInstances.GetNewIdentity(instance);

                instance.IsDeleted = false;

                // Brings the new instance in line with the audio manager's current channel counts,
                // buffer size and sample rate before it is added to the engine.
                InitializeDsp(instance);

                // Runs after an identity has already been assigned, so the instance is not added
                // to mAllDsp a second time.
                if (SoundEngineContext.SoundEngine.mAllDsp.Contains(instance))
                    throw new SoundEngine3InternalException("Can not create dsp instance because it is already used. Dsp manager seems to be wrong implemented.");

                SoundEngineContext.SoundEngine.mAllDsp.Add(instance);

                return instance;

            }
        }

        private void InitializeDsp(BaseDspPluginInstance dsp)
        {
            dsp.ChangeOutputChannels(SoundEngineContext.SoundEngine.AudioManager.OutputChannels);
            dsp.ChangeInputChannels(SoundEngineContext.SoundEngine.AudioManager.InputChannels);
            dsp.ChangeBufferSize(SoundEngineContext.SoundEngine.AudioManager.PreferredBufferSize);
            dsp.ChangeSampleRate(SoundEngineContext.SoundEngine.AudioManager.SampleRate);
        }

        /// <summary>
        /// Delete a instance and host window.
        /// </summary>
        /// <param name="dsp">Instance for delete.</param>
        /// <exception cref="SoundEngine3InternalException"/> 
        public void RemoveDspInstance(BaseDspPluginInstance dsp)
        {
            lock (SoundEngineContext.SoundLocker)
            {
                // Only instances currently in the engine's DSP list can be removed; anything else
                // throws before any state changes.
                if (!SoundEngineContext.SoundEngine.mAllDsp.Contains(dsp))
                    throw new SoundEngine3InternalException("Can not remove dsp instance. It has not been used.");

                SoundEngineContext.SoundEngine.mAllDsp.Remove(dsp);
                SoundEngineContext.SoundEngine.mAllParameterizedAudioInstances.ReleaseIdentity(dsp);
                
                // Detaches the instance from its mixer channel.
                dsp.MixerChannel = null;

                if (dsp.IsDeleted)
                    throw new SoundEngine3InternalException("Can not delete a already deleted dsp", SoundEngine3ErrorCode.DspAlreadyDeleted);
                dsp.IsDeleted = true;

                // Any host window still open for this instance is closed before the owning manager
                // is told to drop its references.
                var window = FindHostWindowByInstance(dsp);
                if (window != null) window.Close();

                dsp.DspPlugin.PluginManager.RemoveDspInstance(dsp);
            }
        }

        /// <summary>
        /// Keeps at most one tracked window per instance: an existing window is shown again instead
        /// of asking the manager for a second one. A new window must not be null. It is tracked and
        /// subscribed to OnClosed, so closing it removes it from the list. This method does not
        /// take SoundLocker.
        /// </summary>
        public BaseDspPluginInstanceHostWindow ShowDspPluginInstance(object aplication, BaseDspPluginInstance dspPlugin)
        {
            var window = FindHostWindowByInstance(dspPlugin);
            if (window != null)
            {
                window.Show();
                return window;
            }

            var win = dspPlugin.DspPlugin.PluginManager.ShowDspPluginInstance(aplication, dspPlugin);
            if (win == null)
                throw new NullReferenceException("OnShowDspPluginInstance returned null, that is not allowed");
            mAllOpenedDspHostWindows.Add(win);
            win.OnClosed += DspHostWindow_Closed;
            win.Show();
            return win;
        }

        private void DspHostWindow_Closed(object sender, EventArgs args)
        {
            // Throws if a closed window was not in the tracked list.
            var win = (BaseDspPluginInstanceHostWindow) sender;
            if (!mAllOpenedDspHostWindows.Remove(win))
                throw new Exception("DspHostWindow was not removed from list.");
        }

        /// <summary>
        /// Linear search comparing instance references; returns null when the instance has no open
        /// window.
        /// </summary>
        private BaseDspPluginInstanceHostWindow FindHostWindowByInstance(BaseDspPluginInstance dspPlugin)
        {
            for (var i = 0; i < mAllOpenedDspHostWindows.Count; i++)
            {
                var host = mAllOpenedDspHostWindows[i];
                if (host.DspPluginInstance == dspPlugin) return host;                    
            }

            return null;
        }

        public ReadOnlyCollection<BaseDspPluginInstance> GetAllUsedDspEffects()
        {
            return mAllUsedDspEffectsReadOnly;
        }

        public ReadOnlyCollection<BaseDspPluginInstanceHostWindow> GetAllOpenedDspHostWindows()
        {
            return mAllOpenedDspHostWindowsReadOnly;
        }

        public ReadOnlyCollection<BaseDspPluginInstance> GetAllUsedDspSynthesizers()
        {
            return mAllUsedDspSynthesizersReadOnly;
        }

        /// <summary>
        /// Find device based on device name and plugin name. Is primary used for presets.
        /// </summary>
        public DspPluginInfo FindDspInfo<T>(string dspName, DspType dspType) where T : BaseDspPluginManager
        {
            IList<DspPluginInfo> dspList;

            if (dspType == DspType.Effect)
            {
                dspList = AvailableDspEffects;
            }
            else if (dspType == DspType.Synthesizer)
            {
                dspList = AvailableDspSynthesizers;
            }
            else
            {
                throw new Exception("Invalid dsp type: " + dspType);
            }


            for (var i = 0; i < dspList.Count; i++)
            {
                if (dspList[i].Name == dspName)
                {
                    var plugin = dspList[i];

                    if (plugin.PluginManager is T)
                        return plugin;
                }
            }

            return null;
        }

        /// <summary>
        /// Find plugin based on plugin name and the manager for handling this plugin.
        /// </summary>
        public DspPluginInfo FindDspInfo(string dspName, DspType dspType)
        {
            IList<DspPluginInfo> dspList;

            if (dspType == DspType.Effect)
            {
                dspList = AvailableDspEffects;
            }
            else if (dspType == DspType.Synthesizer)
            {
                dspList = AvailableDspSynthesizers;
            }
            else
            {
                throw new Exception("Invalid dsp type: " + dspType);
            }

            for (var i = 0; i < dspList.Count; i++)
            {
                if (dspList[i].Name == dspName)
                {
                    return dspList[i];
                }
            }

            return null;
        }

        public void Dispose()
        {
            ReadOnlyCollection<BaseDspPluginInstanceHostWindow> hosts = GetAllOpenedDspHostWindows();
            // Walks from the end because each closed window can be removed from the list this
            // read-only view wraps. Removing it shifts only indices that have already been
            // visited.
            for (var i = hosts.Count - 1; i >= 0; i--)
            {
                hosts[i].Close();
            }
        }

        public void AddPlugin(BaseDspPluginManager pluginManager)
        {
            // A manager can be registered once only. Its engine context is set before PluginOwner,
            // whose setter calls OnInitialized, so that hook can already use the context.
            if (mAllPluginManagers.Contains(pluginManager)) throw new Exception("BaseDspPluginManager already added.");
            mAllPluginManagers.Add(pluginManager);
            pluginManager.SetSoundEngineLazy(SoundEngineContext);
            pluginManager.PluginOwner = this;
        }

        internal void AddDspInfo(DspPluginInfo info)
        {
            // The same description object cannot be added twice; equal names from different
            // objects are still allowed.
            if (mDspInfoList.Contains(info)) throw new Exception("DspPluginInfo already exist.");
            mDspInfoList.Add(info);

            switch (info.DspType)
            {
                case DspType.Synthesizer:
                    mAllDspSynthesizers.Add(info);
                    break;
                case DspType.Effect:
                    mAllDspEffects.Add(info);
                    break;
                default:
                    throw new NotSupportedException("No supported DSP type while adding DspPluginInfo.");
            }

            // Creates the manager's list on its first description, with room for 32 entries.
            if (!mDspInfos.ContainsKey(info.PluginManager)) mDspInfos.Add(info.PluginManager, new List<DspPluginInfo>(32));
            mDspInfos[info.PluginManager].Add(info);
        }

        internal void RemoveDspInfo(DspPluginInfo info)
        {
            // Removing a description that was never added throws.
            if (!mDspInfoList.Contains(info)) throw new Exception("DspPluginInfo did not exist. Can not remove.");
            mDspInfoList.Remove(info);

            switch (info.DspType)
            {
                case DspType.Synthesizer:
                    mAllDspSynthesizers.Remove(info);
                    break;
                case DspType.Effect:
                    mAllDspEffects.Remove(info);
                    break;
                default:
                    throw new NotSupportedException("No supported DSP type while remove DspPluginInfo.");
            }

            if (mDspInfos.ContainsKey(info.PluginManager)) mDspInfos[info.PluginManager].Remove(info);
        }

        internal void ClearDspInfos()
        {
            // Empties all four description collections together so they stay consistent. Open
            // instances and host windows are left untouched.
            mDspInfoList.Clear();
            mDspInfos.Clear();
            mAllDspSynthesizers.Clear();
            mAllDspEffects.Clear();
        }

        #endregion

        #region Presets

        /// <summary>
        /// Moves an instance to a given ID, used when restoring presets. AddExistedIndentity
        /// releases the current ID first, so the instance must already be registered.
        /// </summary>
        public void ConfigId(ParameterizedAudioInstance instance, int id)
        {
            SoundEngineContext.SoundEngine.mAllParameterizedAudioInstances.AddExistedIndentity(id, instance);
        }

        #endregion
    }
}
