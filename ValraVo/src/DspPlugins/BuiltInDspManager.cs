using System.Collections.Generic;
using RaltaTo.DspPlugins;
using RaltaTo.Core.Utils;
using SoundEngine3.DspPlugins;
using ValraVo.Scripts.BaseScript;
using ValraVo.DspPlugins.Effects;
using ValraVo.DspPlugins.Synthesizers;
using ValraVo.DspPlugins.Synthesizers.Nodesizer;
using DefaultDspPlugins.Effects;
using DefaultDspPlugins.UI.Effects;
using DefaultDspPlugins.UI.Synthesizers;
using DefaultDspPluginsLib.Effects;
using PrireNex.DefaultDspPlugins.Effects;

namespace ValraVo.DspPlugins
{
    /// <summary>
    /// The DSP plugin manager of the program's own synthesizers and effects, and of DSP scripts.
    /// Each built-in DSP is described by an IDspPlugin; an IDspUIPlugin gives its instances their
    /// editor. The front end shows an instance's editor in the window it returns from
    /// OnHostWindowShow.
    /// </summary>
    public class BuiltInDspManager : BaseDspPluginManager
    {
        IValraVoApplication mApplication;
        List<IDspPlugin> mDsps;
        List<IDspUIPlugin> mDspUIs;
        List<DspScript> mScripts = new List<DspScript>();
        Dictionary<DspPluginInfo, IDspPlugin> mDspOfInfo = new Dictionary<DspPluginInfo, IDspPlugin>();
        Dictionary<DspPluginInfo, DspScript> mScriptOfInfo = new Dictionary<DspPluginInfo, DspScript>();

        public event EventHostWindowShow OnHostWindowShow;

        public BuiltInDspManager(IValraVoApplication application)
        {
            mApplication = application;

            // The built-in synthesizers and effects, and their editors.
            mDsps = new List<IDspPlugin>
            {
                new ModulizerDescription(),
                new NodesizerDescription(),
                new SamplerSynthDescription(),
                new AudioSampleDescription(),
                new LayerDescription(),
                new MidiTerminalDescription(),
                new DefaultDspPluginsLib.Synthesizers.LayerDescription(),
                new ModulizerEffectDescription(),
                new CompressorDescription(),
                new DistortionDescription(),
                new DeplayDescription(),
                new Equalizer2Description(),
                new FlangerDescription(),
                new FreeEqualizerDescription(),
                new ResonanceDescription(),
                new ReverbDescription(),
                new SidechainingDescription(),
                new StereoSplitterDescription(),
            };
            mDspUIs = new List<IDspUIPlugin>
            {
                new ModulizerUIDescription(),
                new ModulizerEffectUIDescription(),
                new SamplerSynthUIDescription(),
                new AudioSampleUIDescription(),
                new LayerUIDescription(),
                new CompressorUIDescription(),
                new FreeEqualizerUIDescription(),
                new SidechainingUIDescription(),
            };
        }

        /// <summary>
        /// Lists the built-in DSPs and the added scripts again.
        /// </summary>
        public override void RefreshDspList()
        {
            mDspOfInfo.Clear();
            mScriptOfInfo.Clear();
            foreach (IDspPlugin dsp in mDsps)
            {
                DspPluginInfo info = dsp.GetDspPluginInfo();
                SetManager(info, this);
                mDspOfInfo.Add(info, dsp);
                Add(info);
            }
            foreach (DspScript script in mScripts)
            {
                AddScriptInfo(script);
            }
        }

        /// <summary>
        /// Offers the script as a DSP of the script's DSP type, named after its file.
        /// </summary>
        public void AddScriptableDsp(DspScript script)
        {
            mScripts.Add(script);
            AddScriptInfo(script);
        }

        void AddScriptInfo(DspScript script)
        {
            DspPluginInfo info = DspPluginInfo.CreateFromMemory(this, StringUtils.GetFilenameFromFullPath(script.FilePath), script.DspType);
            mScriptOfInfo.Add(info, script);
            Add(info);
        }

        /// <summary>
        /// Creates the DSP, and gives it its editor when a built-in editor is made for its type.
        /// </summary>
        protected override BaseDspPluginInstance OnCreateDspInstance(DspPluginInfo dspPlugin)
        {
            DspScript script;
            if (mScriptOfInfo.TryGetValue(dspPlugin, out script))
            {
                return new ScriptDsp(mApplication.Core.SoundEngine.SoundEngineContext, dspPlugin, script);
            }

            BaseDspPluginInstance dsp = mDspOfInfo[dspPlugin].CreateDsp(mApplication.Core, dspPlugin);
            foreach (IDspUIPlugin ui in mDspUIs)
            {
                if (ui.GetDspUIPluginInfo().Dsp == dsp.GetType())
                {
                    dsp.SetUIAdapter(ui.CreateDspUI(mApplication.Core, dsp));
                    dsp.InitializeHostContext(mApplication.Core.HostContext);
                    break;
                }
            }
            return dsp;
        }

        /// <summary>
        /// The instance has left the engine: its editor and the instance let go of what they hold.
        /// </summary>
        protected override void OnRemovedDspInstance(BaseDspPluginInstance dsp)
        {
            dsp.UIAdapter?.Dispose();
            dsp.Dispose();
        }

        /// <summary>
        /// The front end's window for the DSP's editor; null when no front end listens.
        /// </summary>
        protected override BaseDspPluginInstanceHostWindow OnShowDspPluginInstance(object application, BaseDspPluginInstance dspPluginInstance)
        {
            EventHostWindowShow show = OnHostWindowShow;
            return show == null ? null : show(dspPluginInstance);
        }
    }
}
