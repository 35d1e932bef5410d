/*
 * Provides a stereo effect that delays the right channel through a ring buffer whose length comes
 * from one integer parameter. A description class creates instances and reports the effect's name
 * and type. The SplitStereo setter and changes to buffer size or sample rate all go through Reset,
 * which rewinds the counters and grows the buffer. Process then fills the buffer sample by sample
 * and, once it has wrapped, writes delayed samples to the right output. The delay state lives in
 * fields, so it carries over from one Process call to the next.
 */
using System;
using System.Collections.Generic;
using SoundEngine3.AudioContent;
using SoundEngine3.DspPlugins.Meta;
using DefaultDspPluginsLib.Depricated;
using SoundEngine3.AudioProcessing.Generators;
using RaltaTo.Core.Utils;
using RaltaTo.Core;
using RaltaTo.Core.DspPlugins;
using SoundEngine3.DspPlugins;
using SoundEngine3.AudioProcessing;
using SoundEngine3.MIDI.Meta;
using DefaultDspPluginsLib;

namespace PrireNex.DefaultDspPlugins.Effects
{
    public class StereoSplitterDescription : RaltaTo.DspPlugins.IDspPlugin
    {
        /// <summary>
        /// Each call returns a new StereoSplitter with its own delay buffer and counters.
        /// </summary>
        public BaseDspPluginInstance CreateDsp(RaltaTo.Core.RaltaToContext context, DspPluginInfo info)
        {
            return new StereoSplitter(context, info);
        }

        public DspPluginInfo GetDspPluginInfo()
        {
            return new DspPluginInfo("StereoSplitter", DspType.Effect);
        }
    }
    /// <summary>
    /// Widens stereo by delaying only the right channel by SplitStereo samples. The left output is
    /// never written here.
    /// </summary>
    public class StereoSplitter : CoreDspEffectPlugin
    {
       
        /// <summary>
        /// Ring buffer of recorded right-channel samples; only the first SplitStereo slots are
        /// used, even when it is longer.
        /// </summary>
        double[] m_restSound;
        /// <summary>
        /// Counts samples seen since the last Reset, including the ones the recording gate skips.
        /// </summary>
        ulong m_totalSmaple;
        bool m_startUseRecorded;
        /// <summary>
        /// Reset, which runs from the constructor, sets this to 0 before any processing.
        /// </summary>
        int m_recordSample=-1;
        int mSplitStereo;
         
        /// <summary>
        /// Any change calls Reset, which clears the delay line's position and playback state.
        /// </summary>
        public int SplitStereo
        {
            get
            {
                return mSplitStereo;
            }
            set
            {
                mSplitStereo = value;
                Reset();
            }
        }


        public StereoSplitter(RaltaToContext application, DspPluginInfo info)
            : base(application, info)
        {
            CreateParameters();
            // Setting the property calls Reset, which allocates the 500-slot buffer that Process
            // indexes into.
            SplitStereo = 500;
            SupportAudioProcessing = true;
        }

        private void CreateParameters()
        {
            ParameterPropertiesDirect lpMantess = new ParameterPropertiesDirect(this);
            lpMantess.Label = "Split in samples";
            lpMantess.DirectGet += SplitRead;
            // SplitSet truncates the host value to an int, so 250.7 becomes 250, and every set
            // restarts the delay.
            lpMantess.DirectSet += SplitSet;
            lpMantess.MinValue = 1;
            lpMantess.MaxValue = 4000;
            lpMantess.IsInteger = true;
            AddParameter(lpMantess);
        }
        public override Version Version => DspPluginInfo.DefaultVersion;
        public override string PluginInfo => DspPluginInfo.DefaultPluginInfo;

        /// <summary>
        /// Playback restarts, and the buffer only grows and never shrinks. For example, going from
        /// 500 to 200 keeps 500 slots but wraps at 200.
        /// </summary>
        public void Reset()
        {
            m_totalSmaple = 0;
            m_recordSample = 0;
            m_startUseRecorded = false;
            if (m_restSound==null)
            {
                m_restSound = new double[SplitStereo];
            }
            else
            {
                if (SplitStereo>m_restSound.Length)
                {
                    m_restSound = new double[SplitStereo];
                }
            }
        }

        public override void Process(BaseAudioBuffer input, BaseAudioBuffer output)
        {
            double[] wav_in_rigth = input.Channels[1].Samples;
            double[] wav_out_rigth = output.Channels[1].Samples;
            uint psplitVal = (uint)SplitStereo;
            for (int intSampleIndex = 0; intSampleIndex < SoundEngineContext.BufferSize; intSampleIndex++)
            {
                // The first psplitVal+1 samples are not recorded. The right output is left
                // untouched until the buffer has wrapped once.
                if (m_totalSmaple++ > psplitVal)
                {
                    if (m_recordSample>=psplitVal)
                    {
                        // This wrap is what first sets m_startUseRecorded. With 500, recording
                        // fills slots 0 to 499, and the next sample wraps back to slot 0.
                        m_recordSample = m_recordSample % (int)psplitVal;
                        m_startUseRecorded = true;
                    }
                    m_restSound[m_recordSample++] = wav_in_rigth[intSampleIndex];
                }
                if (m_startUseRecorded)
                {
                    // Reads the slot after the write position. After the wrap this holds the
                    // oldest sample, about psplitVal samples back.
                    int readPos = m_recordSample + 1;
                    if (readPos>=psplitVal)
                        readPos = readPos % (int)psplitVal;
                    // Traced with 500: writing slot 0 leaves m_recordSample at 1, so slot 2 is
                    // read, and that slot was last written 498 samples earlier.
                    wav_out_rigth[intSampleIndex] = m_restSound[readPos];
                }
            }
        }
        public override void Dispose()
        {
        }
        protected override void OnProcessEvents(List<MidiMessage> midiMessages)
        {
        }
        protected override void OnChangeBufferSize(int bufferSize)
        {
            // A buffer size or sample rate change restarts the delay, so the right output stays
            // untouched again until the buffer refills.
            Reset();
        }
        protected override void OnChangeSampleRate(double sampleRate)
        {
            Reset();
        }
        protected override void OnChangeInputChannels(int channels)
        {

        }

        protected override void OnChangeOutputChannels(int channels)
        {
        }
        private double SplitRead()
        {
            return SplitStereo;
        }
        private void SplitSet(double value)
        {
            SplitStereo = (int)value;
        }
    }
}
