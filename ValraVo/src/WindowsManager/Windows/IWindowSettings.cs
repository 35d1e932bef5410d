/*
 * Settings window that lists devices and shows parameter controls. Audio and graphics device lists
 * are filled with header rows and devices and can be cleared. MIDI in and out ports are added and
 * removed one at a time, and the window is told which audio, MIDI in and graphics device is
 * selected.
 */
using System;
using ValraVo.Graphics.Manager;
using SoundEngine3;
using SoundEngine3.MIDI;
using RaltaTo.Core.Utils;

namespace ValraVo.WindowsManager.Windows
{
    public interface IWindowSettings
        : IWindowContent
        , Misc.IControlContainer
        , IViewer<WindowSettingsController>
    {
        void OnAddAudioDevice(SoundDevice device);
        void OnAddAudioDeviceHeader(String header);
        void OnClearAudioDevices();

		void OnAddMidiInDevice(MidiInPort device);
		void OnRemovedMidiInDevice(MidiInPort device);

		void OnAddMidiOutDevice(MidiOutPort device);
		void OnRemovedMidiOutDevice(MidiOutPort device);

		void OnAddGraphicsDevice(GraphicDeviceWrapped device);
        void OnAddGraphicsDeviceHeader(String header);
        void OnClearGraphicsDevices();

        void OnSelectedAudioDevice(SoundDevice selected);
        void OnSelectedMidiInDevice(MidiInPort selected);
        void OnSelectedGraphicsDevice(GraphicDeviceWrapped selected);
    }
}
