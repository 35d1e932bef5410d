using DefaultDspPlugins.UI.Common.GUI;
using SharpDepend.Datatypes;
using SoundEngine3.DspPlugins;
using SoundEngine3.DspPlugins.Meta;
using RaltaTo.Core;
using RaltaTo.Core.Managers;
using RaltaTo.Core.Managers.PopupMenuManager;
using RaltaTo.DspPlugins;
using RaltaTo.Helpers;
using PrireNex.Core.InternalEvents;
using ValraVo.DspHost;
using ValraVo.DspPlugins;
using ValraVo.DspPlugins.Classes;
using ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.MathElementLayout;
using ValraVo.Graphics.Components;
using ValraVo.Graphics.GUI;
using ValraVo.System;
using ValraVo.TrackArea;
using ValraVo.TrackArea.Events;

namespace PrireNex.DefaultDspPlugins.Effects
{
    /// <summary>
    /// Registers the sidechain ducking editor with the host; the info pairs the Sidechaining
    /// processor type with SidechainingUI.
    /// </summary>
    public class SidechainingDescription : IDspUIPlugin
    {
        public IDspUIPluginInfo GetDspUIPluginInfo()
        {
            return new DspUIPluginInfo<Sidechaining, SidechainingUI>();
        }

        /// <summary>
        /// Builds a fresh SidechainingUI per call; the context and dsp arguments are not used here,
        /// the plugin arrives later through OnSetDspPlugin.
        /// </summary>
        public BaseDspUIPluginAdapter CreateDspUI(RaltaToContext context, BaseDspPluginInstance dsp)
        {
            return new SidechainingUI();
        }
    }
}
