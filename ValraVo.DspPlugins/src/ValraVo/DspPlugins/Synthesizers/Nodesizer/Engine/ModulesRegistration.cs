/*
 * Keeps a process-wide table of module types, keyed by their short type name, each paired with a
 * display name from ModuleDisplayAttribute or the type name. Builds instances either by type or by
 * that key. Each instance built here receives the engine's sample rate, buffer size and output
 * channel count right after construction.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine
{
    public static class ModulesRegistration
    {
        /// <summary>
        /// Keyed by Type.Name, not by the display text, so two types with the same short name in
        /// different namespaces cannot both register; the second registration is ignored.
        /// </summary>
        static Dictionary<string, ModuleInfo> mTypes = new Dictionary<string, ModuleInfo>();

        public struct ModuleInfo : IComparable<ModuleInfo>
        {
            public Type ModuleType;
            public string Display;

            /// <summary>
            /// Compares by display name, so sorting Modules orders them by display name.
            /// </summary>
            public int CompareTo(ModuleInfo other)
            {
                return Display.CompareTo(other.Display);
            }
        }

        public static IEnumerable<ModuleInfo> Modules
        {
            get { return mTypes.Values; }
        }

        public static void RegisterModule<T>() where T : BaseModule
        {
            Type type = typeof (T);

            if (!mTypes.ContainsKey(type.Name))
            {
                ModuleInfo moduleInfo;
                moduleInfo.ModuleType = type;
                moduleInfo.Display = GetName(type);

                mTypes.Add(type.Name, moduleInfo);
            }
        }

        internal static string GetName(Type module)
        {
            ModuleDisplayAttribute[] attributes =
                (ModuleDisplayAttribute[])module.GetCustomAttributes(typeof (ModuleDisplayAttribute), true);

            if (attributes.Length > 0)
            {
                return attributes[0].Display;
            }
            return module.Name;
        }

        public static BaseModule CreateInstance(Type type, ModuleManager manager)
        {
            // The type must have a public constructor taking a ModuleManager.
            BaseModule instance = (BaseModule)Activator.CreateInstance(type, manager);
            instance.ChangeSampleRate(manager.SoundEngineContext.SampleRate);
            instance.ChangeBufferSize(manager.SoundEngineContext.BufferSize);
            instance.ChangeOutputChannels(manager.SoundEngineContext.OutputChannels);

            return instance;
        }

        public static BaseModule CreateInstance(string moduleName, ModuleManager manager)
        {
            // This one name is rewritten to MultiplyModule before the lookup. Any other
            // unregistered name makes the dictionary indexer throw KeyNotFoundException.
            if (moduleName == "MultiplyModlue")
            {
                moduleName = "MultiplyModule";
            }

            return CreateInstance(mTypes[moduleName].ModuleType, manager);
        }
    }
}
