/*
 * Tone generator driven by MIDI note-on messages. ProcessEvents queues note-on messages. Each
 * ProcessOutput call first zeroes the internal output buffer. It then turns each queued message
 * into an OngoingSample entry that starts at the message's delta frame. Finally it writes a sine
 * tone for each entry, from its start sample to the end of the buffer, into the first one or two
 * channels. Entries that wrote samples are kept with StartSample reset to 0 for the next buffer.
 * Changes to buffer size, sample rate and output channels are passed on to the internal output
 * buffer.
 */
namespace ValraVo.DspPlugins
{
    using System;
    using ValraVo.DspPlugins.Classes;
    using SoundEngine3.AudioProcessing;
    using SoundEngine3;
    using SoundEngine3.DspPlugins;
    using SoundEngine3.DspPlugins.Meta;
    using SoundEngine3.MIDI;
    using SoundEngine3.MIDI.Meta;

    public class DspPlugin2
    {
        /// <summary>
        /// Amplitude factor applied to every tone sample; starts at 1.
        /// </summary>
        public float Volyme = 1f;
        private BaseAudioBuffer m_internal_output;

        private ObjectList mMidiMessages;
        private ObjectList mOngoingSamples;
        private SoundEngine mSoundEngine;

        public DspPlugin2(SoundEngine soundEngine)
        {
            mSoundEngine = soundEngine;
            mMidiMessages = new ObjectList();
            mOngoingSamples = new ObjectList();

            m_internal_output = mSoundEngine.CreateOutputBuffer(this);
            CreateParameters();
            // Sizes the engine-created output buffer from the audio manager's current output
            // channel count and preferred buffer size.
            ReCreateBuffer();
        }

        private void CreateParameters()
        {
            Volyme = 1f;
        }

        public int GetMidiInputChannelCount()
        {
            return 0;
        }
        public int GetMidiOutputChannelCount()
        {
            return 0;
        }
        public int GetPluginTypeVersion()
        {
            return 1;
        }
        public int GetVendorVersion()
        {
            return 1;
        }
        public string GetVendorString()
        {
            return "Script dsp";
        }
        public int ProgramCount()
        {
            return 0;
        }
        public Program[] GetPrograms()
        {
            return new Program[0];
        }
        public void CreateProcessOutputAvailable()
        {
        }
        public object CreateNativeDspPluginContext()
        {
            return null;
        }
        public void Process(BaseAudioBuffer input, BaseAudioBuffer output)
        {
            throw new NotSupportedException("AudioSampler only support ProcessOutput().");
        }
        public BaseAudioBuffer ProcessOutput()
        {
            // Reset output;
            foreach (Channel ch in m_internal_output.Channels)
            {
                // Zeroing first matters because tones overwrite samples with = instead of adding
                // to them. Any sample that no tone reaches must be silent rather than left over
                // from the previous buffer.
                for (int i = ch.BufferSize - 1; i >= 0; i--)
                {
                    ch.Samples[i] = 0;
                }
            }

            // Process new sample
            if (mMidiMessages.Count > 0)
            {
                for (int i = mMidiMessages.Count - 1; i >= 0; i--)
                {
                    MidiMessage msg = (MidiMessage) mMidiMessages[i];
                    // Each queued note becomes an entry that starts at its DeltaFrame within this
                    // buffer. The note's first MIDI data parameter becomes the Pitch that
                    // ToneSample divides by.
                    OngoingSample ongoingSample = OngoingSample.Default;
                    ongoingSample.StartSample = msg.DeltaFrame;
                    ongoingSample.Running = true;
                    ongoingSample.Pitch = msg.MidiData.Parameter1;
                    mOngoingSamples.Add(ongoingSample);
                }
                // Clearing here means each queued message starts exactly one entry.
                mMidiMessages.Clear();
            }

            // Process all samples
            if (mOngoingSamples.Count > 0)
            {
                for (int i = mOngoingSamples.Count - 1; i >= 0; i--)
                {
                    OngoingSample ongoingSample = (OngoingSample) mOngoingSamples[i];

                    int processCount = 0;

                    if (m_internal_output.Channels.Length == 1)
                    {
                        Channel channel = m_internal_output.Channels[0];

                        for (int x = (int)ongoingSample.StartSample; x < channel.BufferSize; x++)
                        {
                            channel.Samples[x] = ToneSample(ongoingSample, x);
                            processCount++;
                        }
                    }
                    else if (m_internal_output.Channels.Length > 1)
                    {
                        Channel channel = m_internal_output.Channels[0];
                        Channel channel2 = m_internal_output.Channels[1];

                        for (int x = (int) ongoingSample.StartSample; x < channel.BufferSize; x++)
                        {
                            // Because samples are assigned rather than summed, when several
                            // entries overlap the one processed last (the lowest list index)
                            // decides each sample. Channels beyond the second stay at zero.
                            channel.Samples[x] = ToneSample(ongoingSample, x);
                            channel2.Samples[x] = ToneSample(ongoingSample, x);
                            processCount++;
                        }
                    }

                    // processCount is 0 only when StartSample is at or past the buffer size, for
                    // example a delta frame of 512 in a 512-sample buffer. Such an entry is
                    // dropped. Otherwise the updated entry is written back to slot i and continues
                    // from sample 0 in the next buffer.
                    if (processCount == 0)
                        mOngoingSamples.RemoveAt(i);
                    else
                    {
                        ongoingSample.StartSample = 0;
                        ongoingSample.ProcessedSamples += processCount;
                        mOngoingSamples[i] = ongoingSample;
                    }
                }
            }

            return m_internal_output;
        }
        private double ToneSample(OngoingSample ongoingSample, int x)
        {
            // The sine's argument is the index within the current buffer divided by Pitch. A
            // larger Pitch therefore gives a longer period, and ProcessedSamples plays no part in
            // the phase.
            return Math.Sin(x / ongoingSample.Pitch) * Volyme;
        }
        public void Dispose()
        {
        }

        public void ProcessEvents(MidiMessage[] midiMessages)
        {
            foreach (var msg in midiMessages)
            {
                SoundEngine3.MIDI.Meta.MidiData data = msg.MidiData;
                switch (data.Status)
                {
                    // Only NoteOn messages are queued; every other status, including note-off, is
                    // ignored.
                    case SoundEngine3.MIDI.Meta.MidiStatus.NoteOn:
                        mMidiMessages.Add(msg);
                        break;
                }
            }
        }

        public void ChangeBufferSize(int min, int max, int preferred)
        {
            // Each output channel is resized to the preferred size.
            foreach (Channel ch in m_internal_output.Channels)
                ch.SetBufferSize(preferred);
        }
        public void ChangeSampleRate(double sampleRate)
        {
            m_internal_output.SampleRate = sampleRate;
        }
        public void ChangeInputChannels(int channels)
        {
        }
        public void ChangeOutputChannels(int channels)
        {
            ReCreateBuffer();
        }

        /// <summary>
        /// Reads both values from the engine's audio manager, so ChangeOutputChannels takes the
        /// channel count from there rather than from its own argument.
        /// </summary>
        private void ReCreateBuffer()
        {
            int preferredBufferSize = this.mSoundEngine.AudioManager.PreferredBufferSize;
            int outputChannels = this.mSoundEngine.AudioManager.OutputChannels;
            this.m_internal_output.SetChannels(outputChannels, preferredBufferSize);
        }
    }
}
