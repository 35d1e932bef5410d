namespace PrireNex_3_WindowsDesktop.SoundEngine.Classes
{
    using System;
    using Jacobi.Vst.Core.Host;
    using ValraVo.DspPlugins;

    /// <summary>
    /// The host side of a VST plug-in in this program: what the plug-in reports back (a
    /// parameter it changed itself) is raised as OnParameterChanged for its VstDspPluginInstance.
    /// </summary>
    internal sealed class HostCommandStub : IVstHostCommandStub
    {
        public HostCommandStub( HostContext hostContext )
        {
            HostContext = hostContext;
        }

        public HostContext HostContext { get; private set; }

        public event Action<int, float> OnParameterChanged;

        public void SetParameterAutomated( int index, float value )
        {
            OnParameterChanged?.Invoke( index, value );
        }
    }
}
