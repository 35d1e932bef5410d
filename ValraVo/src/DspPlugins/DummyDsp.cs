/*
 * A DSP plugin instance that holds parameters but processes no audio, video or MIDI. Parameters
 * are pushed in from outside, through AddDummyParameter or the internal RemoteParameter overload.
 * Process and OnProcessOutput throw NotSupportedException. The buffer-size, sample-rate, channel,
 * event, ID-change and dispose calls do nothing.
 */
using System;
using System.Collections.Generic;
using SoundEngine3.AudioProcessing;
using SoundEngine3.MIDI.Meta;
using SoundEngine3.DspPlugins;
using SoundEngine3;
using RaltaTo.Core.DspHost;
using SoundEngine3.DspPlugins.Meta;

namespace ValraVo.DspPlugins
{
    public class DummyDsp : BaseDspPluginInstance, IDummyDsp
    {

        public DummyDsp(SoundEngineContext application, DspPluginInfo dspInfo) : base(application, dspInfo)
        {
            // Both processing flags are cleared at construction and nothing here sets them again.
            base.SupportAudioProcessing = false;
            base.SupportVideoProcessing = false;
        }

        protected override void OnIDChanged(int id)
        {
        }

        public void AddDummyParameter(ParameterProperties parameter)
        {
            AddParameter(parameter);
        }

        internal void AddParameter(RemoteParameter remoteParameter)
        {
            // The RemoteParameter is handed to the base as a ParameterProperties.
            base.AddParameter((ParameterProperties)remoteParameter);
        }

        internal void SetProperties(int midiInputChannelCount, int midiOutputChannelCount, int pluginTypeVersion, int vendorVersion, string vendorString)
        {
        }

        public override Version Version
        {
            // Version is the default from DspPluginInfo, and PluginInfo is an empty string.
            get { return DspPluginInfo.DefaultVersion; }
        }

        public override string PluginInfo
        {
            get { return string.Empty; }
        }

        public override void Process(BaseAudioBuffer input, BaseAudioBuffer output)
        {
            throw new NotSupportedException();
        }

        public override BaseAudioBuffer OnProcessOutput()
        {
            throw new NotSupportedException();
        }

        public override void ChangeBufferSize(int bufferSize)
        {
        }

        public override void ChangeSampleRate(double sampleRate)
        {
        }

        public override void ChangeInputChannels(int channels)
        {
        }

        public override void ChangeOutputChannels(int channels)
        {
        }

        protected override void OnProcessEvents(List<MidiMessage> midiMessages)
        {
        }

        public override void Dispose()
        {
        }

    }
}
