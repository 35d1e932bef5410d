// Stand-in for VST.NET's VstPluginContext (not served): no native VST host is here, so no
// plug-in file can be loaded; Create refuses every file.
using System;
using System.Collections.Generic;
using System.IO;
using Jacobi.Vst.Core;
using Jacobi.Vst.Core.Host;

namespace Jacobi.Vst.Interop.Host
{
    public class VstPluginContext : IDisposable
    {
        private readonly Dictionary<string, object> mProperties = new Dictionary<string, object>();

        private VstPluginContext()
        {
        }

        public IVstPluginCommandStub PluginCommandStub { get; private set; }
        public VstPluginInfo PluginInfo { get; private set; }

        public static VstPluginContext Create(string pluginPath, IVstHostCommandStub hostCmdStub)
        {
            if (hostCmdStub == null)
                throw new ArgumentNullException("hostCmdStub");
            if (!File.Exists(pluginPath))
                throw new FileNotFoundException("VST plug-in not found.", pluginPath);
            throw new NotSupportedException("Native VST plug-ins can not be loaded: " + pluginPath);
        }

        /// <summary>
        /// Keeps a value with the context under a name.
        /// </summary>
        public void Set(string name, object value)
        {
            mProperties[name] = value;
        }

        public void Dispose()
        {
            mProperties.Clear();
        }
    }
}
