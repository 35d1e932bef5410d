using System;
using System.Collections.Generic;
using SoundEngine3;
using SoundEngine3.AudioProcessing;
using SoundEngine3.DspPlugins;
using SoundEngine3.MIDI.Meta;
using ValraVo.Scripts.BaseScript;

namespace ValraVo.DspPlugins
{
    /// <summary>
    /// A DSP made by a DSP script: every call is handed to the static method of the same name of
    /// the script's Script class (see the DspScript template). The script must be running.
    /// </summary>
    class ScriptDsp : BaseDspPluginInstance
    {
        DspScript mScript;

        public ScriptDsp(SoundEngineContext soundEngine, DspPluginInfo dspInfo, DspScript script)
            : base(soundEngine, dspInfo)
        {
            mScript = script;
        }

        public override Version Version
        {
            get { return new Version((int)mScript.Invoke("GetVendorVersion"), 0); }
        }

        public override string PluginInfo
        {
            get { return (string)mScript.Invoke("GetVendorString"); }
        }

        /// <summary>
        /// The script takes a minimum, maximum and preferred size; all three are the size given.
        /// </summary>
        public override void ChangeBufferSize(int bufferSize)
        {
            mScript.Invoke("ChangeBufferSize", bufferSize, bufferSize, bufferSize);
        }

        public override void ChangeSampleRate(double sampleRate)
        {
            mScript.Invoke("ChangeSampleRate", sampleRate);
        }

        public override void ChangeInputChannels(int channels)
        {
            mScript.Invoke("ChangeInputChannels", channels);
        }

        public override void ChangeOutputChannels(int channels)
        {
            mScript.Invoke("ChangeOutputChannels", channels);
        }

        public override void Process(BaseAudioBuffer input, BaseAudioBuffer output)
        {
            mScript.Invoke("Process", input, output);
        }

        public override BaseAudioBuffer OnProcessOutput()
        {
            return (BaseAudioBuffer)mScript.Invoke("ProcessOutput");
        }

        protected override void OnProcessEvents(List<MidiMessage> midiMessages)
        {
            mScript.Invoke("ProcessEvents", new object[] { midiMessages.ToArray() });
        }

        public override void Dispose()
        {
            mScript.Invoke("Dispose");
        }
    }
}
