/*
 * Program finder window for a current DSP that is told when programs are added, removed or
 * cleared. Its settable Title hides the one from IWindowContent.
 */
using System;
using SoundEngine3.DspPlugins;
using SoundEngine3.DspPlugins.Meta;
using RaltaTo.Core.Utils;

namespace ValraVo.WindowsManager.Windows
{
    public interface IWindowProgramFinder
        : IWindowContent
        , IViewer<WindowProgramFinderController>
    {
        String Title { get; set; }

        BaseDspPluginInstance CurrentDsp { get; set; }
        void OnProgramAdded(Program program);
        void OnProgramRemoved(Program program);
        void OnProgramsCleared();
    }
}
