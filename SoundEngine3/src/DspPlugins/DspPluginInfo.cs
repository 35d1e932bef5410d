/*
 * Describes one loadable DSP plugin: its display name, its effect or synthesizer type, the manager
 * that creates its instances, and either a file path or nothing for plugins built in memory.
 */
using System;

namespace SoundEngine3.DspPlugins
{
    public sealed class DspPluginInfo
    {
        public static readonly string DefaultPluginInfo = "Caltenex Studio 3 Plugins.";
        public static Version DefaultVersion { get; } = new Version(1, 0);

        /// <summary>
        /// The public constructors copy the name into PluginFilePath, so only CreateFromMemory
        /// yields true here.
        /// </summary>
        public bool FromMemory { get { return PluginFilePath == null; } }
        public string Name { get; private set; }
        public DspType DspType { get; private set; }
        public BaseDspPluginManager PluginManager { get; internal set; }
        public string PluginFilePath { get; private set; }
        public object Tag { get; set; }
        public bool IsInternal { get; private set; }

        public DspPluginInfo(string name, DspType dspType, bool isInternal)
        {
            if (name == null) throw new ArgumentNullException("name");

            IsInternal = isInternal;
            Name = name;
            PluginFilePath = name;
            DspType = dspType;
        }

        public DspPluginInfo(string name, DspType dspType) : this(name, dspType, false) { }

        public static DspPluginInfo CreateFromFilePath(BaseDspPluginManager pluginManager, string pluginFilePath, DspType dspType)
        {
            if (pluginFilePath == null) throw new ArgumentNullException("pluginFilePath");
            var info = new DspPluginInfo(pluginFilePath, dspType) { PluginManager = pluginManager };

            // Normalises backslashes so that both separators are recognised. The name is the text
            // between the last separator and the last dot. For "C:\Plugins\Reverb.dll": slashIndex
            // 11, dotIndex 17, Name "Reverb". PluginFilePath keeps the full path.
            int slashIndex = pluginFilePath.Replace('\\', '/').LastIndexOf("/") + 1;
            int dotIndex = pluginFilePath.LastIndexOf('.');

            info.Name = pluginFilePath.Substring(slashIndex, dotIndex - slashIndex);
            return info;
        }

        public static DspPluginInfo CreateFromMemory(BaseDspPluginManager pluginManager, string name, DspType dspType)
        {
            var info = new DspPluginInfo(name, dspType);
            if (pluginManager == null) throw new ArgumentNullException("pluginManager");

            // Clearing the path is what marks the description as coming from memory.
            info.PluginFilePath = null;
            info.PluginManager = pluginManager;

            return info;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
