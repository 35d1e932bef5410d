/*
 * Audio inputs window that is given the callback to call with the chosen input.
 */
using System;
using SoundEngine3.AudioProcessing;

namespace ValraVo.WindowsManager.Windows
{
    public interface IAudioInputsWindow : IWindowContent
    {
        void SetChooseInputCallback(Action<AudioInput> onInputChoosen);
    }
}
