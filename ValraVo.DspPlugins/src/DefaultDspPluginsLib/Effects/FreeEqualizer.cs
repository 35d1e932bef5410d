/*
 * Seven-band parametric equalizer plugin. Each band has four parameters: filter type, frequency,
 * bandwidth and gain. Their handlers store the value and call UpdateFilters, which pushes the
 * settings to every band filter on every channel and raises a flag the editor reads through
 * HasUpdated. OnChangeOutputChannels recreates the filters: native ones when native processing is
 * on, and managed FilterBiquad ones always. Process runs each channel through the seven bands in
 * series and hands the result to a buffer kept for visualisation.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using RaltaTo.Core;
using SoundEngine3.DspPlugins;
using RaltaTo.Core.DspPlugins;
using SoundEngine3.AudioProcessing;
using SoundEngine3.MIDI.Meta;
using SoundEngine3.AudioProcessing.Filters;
using SoundEngine3.DspPlugins.Meta;
using SoundEngine3.AudioContent;
using SoundEngine3;

namespace DefaultDspPluginsLib.Effects
{
    /// <summary>
    /// Seven-band equalizer; each band owns one biquad per output channel (a native one while
    /// native processing is used), and the bands run in series on every channel.
    /// </summary>
    class FreeEqualizer : CoreDspEffectPlugin
    {
        /// <summary>
        /// One parameter object per band, indexed by band number.
        /// </summary>
        public readonly EnumParameter<BiquadType>[] ParameterType = new EnumParameter<BiquadType>[PARAMETERS];
        public readonly ParameterPropertiesDirect[] ParameterFrequency = new ParameterPropertiesDirect[PARAMETERS];
        public readonly ParameterPropertiesDirect[] Q = new ParameterPropertiesDirect[PARAMETERS];
        public readonly ParameterPropertiesDirect[] PeakGain = new ParameterPropertiesDirect[PARAMETERS];

        /// <summary>
        /// Per-band values. The *_iter arrays hold the raw 0..1 parameter values, while _Q and m_fc
        /// hold the converted values handed to the filters.
        /// </summary>
        BiquadType[] Type = new BiquadType[PARAMETERS];
        double[] _Q_iter = new double[PARAMETERS];
        double[] _Q = new double[PARAMETERS];
        double[] m_fc_iter = new double[PARAMETERS];
        double[] m_fc = new double[PARAMETERS];
        double[] m_packGain = new double[PARAMETERS];

        /// <summary>
        /// Band count; every per-band array in this class is sized by it.
        /// </summary>
        const int PARAMETERS = 7;
        static float[] DefaultFrequencies = { 0.001f, 0.01f, 0.05f, 0.1f, 0.2f, 0.3f, 0.7f };
        /// <summary>
        /// Native filter handles, indexed by band and then channel. A band's array is empty when
        /// native processing is off, and Process then falls back to m_filters.
        /// </summary>
        IntPtr[][] m_notchFilter_native = new IntPtr[PARAMETERS][];
        FilterBiquad[][] m_filters = new FilterBiquad[PARAMETERS][];
        BaseAudioBuffer m_visualizerAudio;
        /// <summary>
        /// Set by UpdateFilters and cleared when HasUpdated reports it.
        /// </summary>
        bool m_hasUpdated;

        [DllImport("PrireNexSoundEngineNativeLib.dll", EntryPoint = "Effect_FreeEqualizer_CreateFilterBiquad")]
        public static extern IntPtr Effect_FreeEqualizer_CreateFilterBiquad();
        [DllImport("PrireNexSoundEngineNativeLib.dll", EntryPoint = "Effect_FreeEqualizer_DeleteFilterBiquad")]
        public static extern void Effect_FreeEqualizer_DeleteFilterBiquad(IntPtr ptr);
        [DllImport("PrireNexSoundEngineNativeLib.dll", EntryPoint = "Effect_FreeEqualizer_AddVisuals")]
        public static extern void Effect_FreeEqualizer_AddVisuals(IntPtr ptr, double[] visuals, int visuals_length, int[] frequencies, int frequencies_length, int renderHeight);
        [DllImport("PrireNexSoundEngineNativeLib.dll", EntryPoint = "Effect_FreeEqualizer_SetBiquad")]
        public static extern void Effect_FreeEqualizer_SetBiquad(IntPtr ptr, int type, double fc, double q, double peakGainDB, double sampleRate);
        [DllImport("PrireNexSoundEngineNativeLib.dll", EntryPoint = "Effect_FreeEqualizer_Process")]
        public static extern void Effect_FreeEqualizer_Process(IntPtr ptr, int length, double[] input, double[] output);

        public bool HasUpdated()
        {
            // Returns true once after one or more UpdateFilters calls, then false until the next
            // one.
            if (m_hasUpdated)
            {
                var result = m_hasUpdated;
                m_hasUpdated = false;
                return result;
            }
            else
                return false;
        }
        internal Channel[] OutputChannels
        {
            get { return m_visualizerAudio.Channels; }
        }
        public double[] ParametersFrequencies
        {
            // Returns the live array, not a copy; the values are already converted to hertz.
            get { return m_fc; }
        }

        public double[] ParametersGain
        {
            get { return m_packGain; }
        }

        public void AddVisuals(int parameter, double[] visuals, SharpDepend.Datatypes.FastStructList<int> frequencies, int renderHeight)
        {
            // Visuals come from the band's channel 0 filter: the native one when present,
            // otherwise the managed one.
            if (m_notchFilter_native[parameter].Length > 0)
                Effect_FreeEqualizer_AddVisuals(m_notchFilter_native[parameter][0], visuals, visuals.Length, frequencies.mInternalList, frequencies.Count, renderHeight);
            else
                m_filters[parameter][0].AddVisuals(visuals, frequencies, renderHeight);
        }

        public FreeEqualizer(RaltaToContext coreContext, DspPluginInfo dspPlugin) : base(coreContext, dspPlugin)
        {
            // The visual buffer starts with no channels; Process later fills it from the output.
            m_visualizerAudio = new BaseAudioBuffer(this);
            m_visualizerAudio.SetChannels(0);
            CreateParameters();
            SupportAudioProcessing = true;
        }
        ~FreeEqualizer()
        {
            DisposeNativeObjects();
        }
        void CreateParameters()
        {
            // Creates the filter arrays before any parameter is set, because the parameter
            // handlers call UpdateFilters, which reads the length of every band's arrays.
            OnChangeOutputChannels(0);
            for (int i = 0; i < PARAMETERS; i++)
            {
                // Copied into a local so each lambda captures its own band index rather than the
                // loop variable shared by all iterations.
                int param = i;
                int display = i + 1;
                var parameterType = ParameterType[param] =
                    new EnumParameter<BiquadType>(this)
                {
                    Label = string.Format("Param {0} Type", display),
                };
                parameterType.OnEnumValueChanged += (obj) =>
                {
                    Type[param] = obj.EnumValue;
                    obj.Display = obj.EnumValue.ToString();
                    UpdateFilters(); 
                };
                parameterType.EnumValue = BiquadType.Peak;
                AddParameter(parameterType);

                var fc = ParameterFrequency[param] = new ParameterPropertiesDirect(this)
                {
                    Label = string.Format("Param {0} Freq", display),
                };
                fc.DirectGet += () =>
                {
                    return m_fc_iter[param];
                };
                fc.DirectSet += (value) =>
                {
                    m_fc_iter[param] = value;
                    // The raw 0..1 value is mapped through SoundMath.ExpRange onto 20 Hz to 20
                    // kHz. The display shows the converted value truncated to whole hertz.
                    m_fc[param] = SoundMath.ExpRange(value, 20, 20e3);
                    fc.Display = ((int)m_fc[param]) + " Hz";
                    UpdateFilters();
                };
                fc.MinValue = 0;
                fc.MaxValue = 1;
                fc.RawValue = DefaultFrequencies[param];
                AddParameter(fc);

                var q = Q[param] = new ParameterPropertiesDirect(this)
                {
                    Label = string.Format("Param {0} Bandwidth", display),
                };
                q.DirectGet += () =>
                {
                    return _Q_iter[param];
                };
                q.DirectSet += (value) =>
                {
                    _Q_iter[param] = value;
                    // Bandwidth maps onto 0..10, while the display shows the raw value as a
                    // percentage; for example, raw 0.5 shows 50%.
                    _Q[param] = SoundMath.ExpRange(value, 0, 10);
                    q.Display = ((int)(_Q_iter[param] * 100)) + "%";
                    UpdateFilters();
                };
                q.MinValue = 0;
                q.MaxValue = 1;
                q.RawValue = 0.5;
                AddParameter(q);

                var peakGain = PeakGain[param] = new ParameterPropertiesDirect(this)
                {
                    Label = string.Format("Param {0} Peak gain", display),
                };
                peakGain.DirectGet += () =>
                {
                    return m_packGain[param];
                };
                peakGain.DirectSet += (value) =>
                {
                    // Gain is used as given, within the -10..10 range set below, and is passed to
                    // the filters as peak gain in dB.
                    m_packGain[param] = value;
                    UpdateFilters();
                };
                peakGain.MinValue = -10;
                peakGain.MaxValue = 10;
                peakGain.RawValue = 0;
                AddParameter(peakGain);
            }
        }

        public override Version Version
        {
            get { return DspPluginInfo.DefaultVersion; }
        }

        public override string PluginInfo
        {
            get { return DspPluginInfo.DefaultPluginInfo; }
        }

        protected override void OnChangeOutputChannels(int channels)
        {
            // Native handles from the previous layout are released before the arrays are replaced.
            DisposeNativeObjects();

            for (int p = 0; p < PARAMETERS; p++)
            {
                // With native processing off, each band gets a zero-length native array, so
                // UpdateFilters, Process and AddVisuals take the managed path.
                m_notchFilter_native[p] = new IntPtr[NativeSoundEngineDllImport.UseNativeProcessing ? channels : 0];
                for (int i = 0; i < m_notchFilter_native[p].Length; i++)
                {
                    var filter = Effect_FreeEqualizer_CreateFilterBiquad();
                    m_notchFilter_native[p][i] = filter;
                }
                // Managed filters are created and initialised for every channel, whether or not
                // native ones exist.
                m_filters[p] = new FilterBiquad[channels];
                for (int i = 0; i < channels; i++)
                {
                    m_filters[p][i].Initialize();
                }
            }
            // New filters get the current settings at once.
            UpdateFilters();
        }
        void DisposeNativeObjects()
        {
            for (int p = 0; p < PARAMETERS; p++)
            {
                var array = m_notchFilter_native[p];
                if (array != null)
                {
                    for (int i = 0; i < array.Length; i++)
                    {
                        Effect_FreeEqualizer_DeleteFilterBiquad(m_notchFilter_native[p][i]);
                    }
                }
            }
        }
        protected override void OnChangeSampleRate(double sampleRate)
        {
            UpdateFilters();
        }
        void UpdateFilters()
        {
            for (int p = 0; p < PARAMETERS; p++)
            {
                for (int i = 0; i < m_notchFilter_native[p].Length; i++)
                {
                    // The band type is passed to native code as its integer value, together with
                    // the engine's current sample rate.
                    Effect_FreeEqualizer_SetBiquad(m_notchFilter_native[p][i], (int)Type[p], m_fc[p], _Q[p], m_packGain[p], SoundEngineContext.SampleRate);
                }
                for (int i = 0; i < m_filters[p].Length; i++)
                {
                    m_filters[p][i].SetBiquad(Type[p], m_fc[p], _Q[p], m_packGain[p], SoundEngineContext.SampleRate);
                }
            }
            m_hasUpdated = true;
        }
        public override void Process(BaseAudioBuffer input, BaseAudioBuffer output)
        {
            // The output buffer and each band's filter arrays must have at least as many channels
            // as the input.
            for (int c = 0; c < input.Channels.Length; c++)
            {
                var inputSamples = input.Channels[c].Samples;
                var outputSamples = output.Channels[c].Samples;

                // Bands run in series. Band 0 reads the input and writes the output; after that,
                // inputSamples points at the output, so later bands filter it in place.
                for (int f = 0; f < m_notchFilter_native.Length; f++)
                {
                    if (c < m_notchFilter_native[f].Length)
                        Effect_FreeEqualizer_Process(m_notchFilter_native[f][c], inputSamples.Length, inputSamples, outputSamples);
                    else
                        m_filters[f][c].Process(inputSamples, outputSamples);
                    inputSamples = outputSamples;
                }
            }
            // The processed output is handed to the visual buffer for the editor.
            m_visualizerAudio.Set(output);
        }

        /// <summary>
        /// MIDI events are ignored by this effect.
        /// </summary>
        protected override void OnProcessEvents(List<MidiMessage> midiMessages)
        {
        }
    }
}
