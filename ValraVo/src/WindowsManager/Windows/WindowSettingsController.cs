/*
 * Controller for the settings window, which lists MIDI ports, graphics devices and audio devices
 * and shows the current selections. On its first call only, InitializeOnShown binds to the
 * application: it subscribes to MIDI port add and remove events so the lists follow ports as they
 * come and go, and fills the device lists. Every call then reselects the current devices and
 * rebuilds the audio driver's own settings controls. A sound device change goes through the
 * application controller and rebuilds those controls only when the switch succeeds.
 */
using System.Collections.Generic;
using SoundEngine3.MIDI;
using RaltaTo.Core.Utils;
using ValraVo.Graphics.Manager;
namespace ValraVo.WindowsManager.Windows
{
    public class WindowSettingsController : Controller<IWindowSettings>
    {
        private IValraVoApplication mApplication;
        private List<MidiInPort> mMidiInPorts = new List<MidiInPort>();
        private List<MidiOutPort> mMidiOutPorts = new List<MidiOutPort>();
        private List<SoundEngine3.SoundDevice> mSoundDevices = new List<SoundEngine3.SoundDevice>();
        private List<GraphicDeviceWrapped> mGraphicDevices = new List<GraphicDeviceWrapped>();
        public WindowSettingsController(IWindowSettings viewer)
            : base(viewer)
        {
        }
        internal void InitializeOnShown(IValraVoApplication application)
        {
            // mApplication also serves as the first-show flag, so subscriptions and list filling
            // happen once and later shows only refresh the selections. An application passed on a
            // later call is ignored.
            if (mApplication == null)
            {
                mApplication = application;
                mApplication.Core.SoundEngine.MidiHandler.MidiInPortAdded += MidiHandler_MidiInPortAdded;
                mApplication.Core.SoundEngine.MidiHandler.MidiInPortRemoved += PluginManager_MidiInPortRemoved;
                mApplication.Core.SoundEngine.MidiHandler.MidiOutPortAdded += PluginManager_MidiOutPortAdded;
                mApplication.Core.SoundEngine.MidiHandler.MidiOutPortRemoved += PluginManager_MidiOutPortRemoved;
                foreach (var inPort in mApplication.Core.SoundEngine.MidiHandler.AvailableMidiInPorts)
                    Viewer.OnAddMidiInDevice(inPort);
                foreach (var outPort in mApplication.Core.SoundEngine.MidiHandler.AvailableMidiOutPorts)
                    Viewer.OnAddMidiOutDevice(outPort);
                foreach (var graphDev in mApplication.Core.GraphicsManager.Plugins)
                    Viewer.OnAddGraphicsDevice(graphDev);
                // Devices are grouped by owning driver, and a header is emitted whenever the owner
                // differs from the previous device's. For example, devices owned by A, A, B give
                // header A, two devices, header B, one device. If one driver's devices are not
                // listed together, its header appears again.
                SoundEngine3.AudioIO.BaseAudioDriver last = null;
                foreach (var audioDev in mApplication.Core.SoundEngine.AudioManager.Plugins)
                {
                    if (last != audioDev.PluginOwner)
                        Viewer.OnAddAudioDeviceHeader(audioDev.PluginOwner.Name);
                    Viewer.OnAddAudioDevice(audioDev);
                    last = audioDev.PluginOwner;
                }
            }
            Viewer.OnSelectedAudioDevice(mApplication.Core.SoundEngine.AudioManager.CurrentDevice);
            Viewer.OnSelectedMidiInDevice(mApplication.Core.SoundEngine.MidiHandler.CurrentDevice);
            Viewer.OnSelectedGraphicsDevice(mApplication.Core.GraphicsManager.CurrentDevice);
            RaiseSelectAudioRenderer();
        }
        public void SetSoundDevice(SoundEngine3.SoundDevice soundDevice)
        {
            // Nothing happens when the device is already current, and the controls rebuild only if
            // SetSoundDevice returns true.
            if (mApplication.Core.SoundEngine.AudioManager.CurrentDevice != soundDevice)
                if (mApplication.Core.ZSController.SetSoundDevice(soundDevice))
                    RaiseSelectAudioRenderer();
        }
        public void RaiseSelectAudioRenderer()
        {
            Viewer.OnControlsCleared();
            List<SoundEngine3.DspPlugins.Meta.ParameterProperties> parameters = new List<SoundEngine3.DspPlugins.Meta.ParameterProperties>();
            // The current device's driver fills the list with its own parameters, and each one
            // becomes a matching control with default arguments.
            mApplication.Core.SoundEngine.AudioManager.CurrentDevice.PluginOwner.GetGUIControls(parameters);
            foreach (var e in parameters)
            {
                var par = e.CreateMatchedParameterControl(mApplication, default(SharpDepend.Datatypes.BitVector8));
                Viewer.OnControlAdded(par);
            }
        }
        private void MidiHandler_MidiInPortAdded(SoundEngine3.MIDI.BaseMidiDevices sender, SoundEngine3.MIDI.MidiInPort midiPort)
        {
            Viewer.OnAddMidiInDevice(midiPort);
        }
        private void PluginManager_MidiInPortRemoved(SoundEngine3.MIDI.BaseMidiDevices sender, SoundEngine3.MIDI.MidiInPort midiPort)
        {
            Viewer.OnRemovedMidiInDevice(midiPort);
        }
        private void PluginManager_MidiOutPortAdded(SoundEngine3.MIDI.BaseMidiDevices sender, SoundEngine3.MIDI.MidiOutPort midiPort)
        {
            Viewer.OnAddMidiOutDevice(midiPort);
        }
        private void PluginManager_MidiOutPortRemoved(SoundEngine3.MIDI.BaseMidiDevices sender, SoundEngine3.MIDI.MidiOutPort midiPort)
        {
            Viewer.OnRemovedMidiOutDevice(midiPort);
        }
        public void SaveSettings()
        {
            mApplication.Core.SaveSettings();
        }
    }
}
