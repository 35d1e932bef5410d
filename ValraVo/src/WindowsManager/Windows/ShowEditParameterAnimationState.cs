/*
 * The parameter whose animation is edited, plus an action to call if it changed.
 */
using System;
using SoundEngine3.DspPlugins.Meta;

namespace ValraVo.WindowsManager.Windows
{
    public struct ShowEditParameterAnimationState
    {
        public ParameterProperties parameter;
        public Action callsIfChanged;
    }
}
