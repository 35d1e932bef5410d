using SoundEngine3.DspPlugins;

namespace RaltaTo.Core.DspPlugins
{
    /// <summary>
    /// A DSP of the program's own: it runs on the sound engine of the context that creates it and
    /// keeps that context, for the album and its content files.
    /// </summary>
    public abstract class CoreDspPlugin : BaseDspPluginInstance
    {
        /// <summary>
        /// The context the DSP was created in.
        /// </summary>
        public RaltaToContext CoreContext { get; private set; }

        protected CoreDspPlugin(RaltaToContext coreContext, DspPluginInfo dspPlugin)
            : base(coreContext.SoundEngine.SoundEngineContext, dspPlugin)
        {
            CoreContext = coreContext;
        }

        public override string PluginInfo
        {
            get { return DspPluginInfo.DefaultPluginInfo; }
        }
    }
}
