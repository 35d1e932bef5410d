/*
 * Single-tap, tempo-synced delay for up to two channels. Each Holder owns one channel's circular
 * buffer and filter state, and SetDelay sizes those buffers from the delay setting and samples per
 * beat. Process writes a three-band filtered copy of the input into the buffer and adds the slot
 * written one delay length earlier to the output. Because only the filtered input is stored, each
 * input sample yields a single echo. A tempo change seen in Process re-runs SetDelay.
 */
using System;
using SoundEngine3.AudioProcessing.Filters;

namespace DefaultDspPluginsLib.Depricated
{
    public class Effect_Delay
    {
        Holder[] mDelayChannel = new Holder[2];

        int _DelayTime, _delayBufferOffset;
        /// <summary>
        /// Shared by both channels and only ever set to true in this class. Until some channel's
        /// tick first wraps, no echo is added.
        /// </summary>
        bool _start_record = false;
        int _old_BPM;
        double _old_Tempo;
        double mDelay;

        public double DelayVolyme { get; set; }
        public double Band1 { get; set; }
        public double Band2 { get; set; }
        public double Band3 { get; set; }

        public Effect_Delay()
        {
            for (int i = 0; i < mDelayChannel.Length; i++)
                mDelayChannel[i] = new Holder();
            DelayVolyme = 0.8;
            Band1 = 0.8;
            Band2 = 0.8;
            Band3 = 0.8;
        }

        public void SetDelay(int value, double samplesPerBeat)
        {
            _DelayTime = value;
            mDelay = value;
            double b =  samplesPerBeat;
            // The value counts quarter beats: with 22050 samples per beat, value 2 gives 22050*2/4
            // = 11025 samples. A zero result is raised to 1 so Process always has a slot to wrap
            // over.
            _delayBufferOffset = (int)(b * ((double)value / 4.0));
            if (_delayBufferOffset == 0)
                _delayBufferOffset = 1;
            foreach (var m in mDelayChannel)
            {
                // Buffers only grow. A shorter delay keeps the old array after clearing every
                // channel, and uses only its first _delayBufferOffset slots.
                if (m.bufferedDelayLengh < _delayBufferOffset)
                {
                    m.bufferedDelayLengh = _delayBufferOffset;
                    m.bufferedDelay = new double[_delayBufferOffset];
                }
                else
                    ClearBuffers();
            }
        }
        public void ClearBuffers()
        {
            for (int i = 0; i < mDelayChannel.Length; i++)
                mDelayChannel[i].ClearBuffers();
        }
        public void SetSampleRate(int sampleRate, int samplesPerBeat)
        {
            // Clearing and then calling SetDelay makes the buffers match samplesPerBeat before the
            // filters are re-initialised for the new rate.
            ClearBuffers();
            SetDelay(_DelayTime, samplesPerBeat);
            foreach (var v in mDelayChannel)
                v.SetSampleRate(sampleRate);
        }
        public void Process(ref global::PrireNex.DefaultDspPlugins.Effects.Delay.DelayData data, double[] audioBufferLeft, double[] audioBufferRight, double[] audioBufferLeft_ouput, double[] audioBufferRight_output)
        {
            // The high band is scaled to 80%, both in the filter settings and in the stored mix.
            double Band3i = Band3 * 0.8;
            if (_old_Tempo != data.Tempo)
            {
                SetDelay(_DelayTime, data.SamplesPerBeat);
                _old_BPM = (int)data.Tempo;
                _old_Tempo = data.Tempo;
            }

            for (int ch = 0; ch < data.channels; ch++)
            {
                var item = mDelayChannel[ch];
                var eq = item.mEQs;
                {
                    eq.low_volyme = Band1;
                    eq.mid_volyme = Band2;
                    eq.hi_volyme = Band3i;
                }
                var buffered_DelayBuffer = item.bufferedDelay;


                var outputAudio = ch == 0 ? audioBufferLeft : audioBufferRight;
                var audioBufferOut = ch == 0 ? audioBufferLeft_ouput : audioBufferRight_output;

                int max = outputAudio.Length;
                for (int i = 0; i < max; i++)
                {
                    // offsetTick walks 0 to _delayBufferOffset-1 and wraps. A new Holder starts at
                    // -1, so its first step lands on slot 0.
                    if (++item.offsetTick >= _delayBufferOffset)
                    {
                        item.offsetTick = 0;
                        _start_record = true;
                    }
                    if (_start_record)
                    {
                        // Added, not assigned, so the output buffers must already hold the dry
                        // signal or zeros.
                        audioBufferOut[i] += buffered_DelayBuffer[item.offsetTick] * DelayVolyme;
                    }
                    // State-variable filter step giving low (L), band (B) and high (H) outputs
                    // from F1, Q1 and the two delay states D1 and D2.
                    eq.L = eq.D2 + eq.F1 * eq.D1;
                    eq.H = outputAudio[i] - eq.L - eq.Q1 * eq.D1;
                    eq.B = eq.F1 * eq.H + eq.D1;
                    eq.D1 = eq.B;
                    eq.D2 = eq.L;
                    // Written after the read above, so the value read from a slot was stored
                    // _delayBufferOffset samples earlier.
                    buffered_DelayBuffer[item.offsetTick] = eq.L * Band1 + eq.B * Band2 + eq.H * Band3i;
                }
            }
        }
        public void Update(double samplesPerBeat, int mDelayTime, double mDelayVolyme, double mBand1, double mBand2, double mBand3)
        {
            SetDelay(mDelayTime, samplesPerBeat);
            DelayVolyme = mDelayVolyme;
            Band1 = mBand1;
            Band2 = mBand2;
            Band3 = mBand3;
        }

        public class Holder
        {
            internal Holder()
            {
                bufferedDelay = new double[0];
                mEQs = new FilterEQFast();
            }
            internal double[] bufferedDelay;
            internal int bufferedDelayLengh;

            internal int offsetTick = -1;
            internal void SetSampleRate(double sampleRate)
            {
                mEQs.SampleRate = sampleRate;
                mEQs.Init();
            }
            internal FilterEQFast mEQs;
            internal void ClearBuffers()
            {
                // Resets the tick to 0, not -1, so after a clear the first sample uses slot 1
                // unless the delay is one sample long.
                offsetTick = 0;
                Array.Clear(bufferedDelay, 0, bufferedDelay.Length);
            }
        }
    }
}
