/*
 * Base for audio drivers that render through an AudioBufferProcessor. When the processor needs a
 * buffer, the renderer first has the subclass fetch input, then raises the driver's buffer update
 * with the output buffer. It also builds the buffer size and sample rate controls for the UI.
 * Their change handlers forward to the subclass's SetBufferSize and SetSampleRate. Their starting
 * values come from OnRequestUpdateParameters. The processor starts with both minimum and maximum
 * buffer counts at 2.
 */
using SoundEngine3.DataTypes;
using SoundEngine3.Performance;
using System;
using System.Collections.Generic;
using SoundEngine3.DspPlugins.Meta;

namespace SoundEngine3.AudioProcessing {
    public abstract class CommonRenderer : AudioIO.BaseAudioDriver {
        /// <summary>
        /// Sizes in samples. Each value equals its name, so casting to int gives the size passed to
        /// SetBufferSize.
        /// </summary>
        public enum BufferSizes {
            _512 = 512,
            _1024 = 1024,
            _1536 = 1536,
            _2048 = 2048,
            _2560 = 2560,
            _3072 = 3072,
            _3584 = 3584,
            _4096 = 4096,
            _4608 = 4608,
            _5120 = 5120,
            _5632 = 5632,
            _6144 = 6144,
            _6656 = 6656,
            _7168 = 7168,
            _7680 = 7680,
            _8192 = 8192,
            _32768 = 32768,
        }

        protected readonly AudioBufferProcessor AudioBufferProcessor;

        EnumParameter<BufferSizes> bufferSizeProperty;

        EnumParameter<SampleRates.Value> sampleRateProperty;

        int mMinBufferCount = 2;
        int mMaxBufferCount = 3;

        protected readonly AudioIO.RecordHelper RecordHelper = new AudioIO.RecordHelper();

        ParameterPropertiesMapper<object> minBufferCount;

        ParameterPropertiesMapper<object> maxBufferCount;

        protected abstract void FeatchInput();

        /// <summary>
        /// Reports the current sample rate and buffer size, so the UI controls start from them.
        /// </summary>
        protected abstract void OnRequestUpdateParameters(out int sampleRate, out BufferSizes bufferSize);

        protected abstract void SetBufferSize(int bufferSize);

        protected abstract void SetSampleRate(int sampleRate);

        public CommonRenderer(string name)
            : base(name) {
            AudioBufferProcessor = new AudioBufferProcessor(this.Name);

            AudioBufferProcessor.MaxBuffers = 2;
            AudioBufferProcessor.MinBuffers = 2;

            AudioBufferProcessor.BufferNeeded += new EventOnBuffer(MAudioBufferProcessor_BufferNeeded);
        }

        /// <summary>
        /// Input is fetched before the buffer update is raised, so whatever FeatchInput gathers is
        /// ready before the handlers run.
        /// </summary>
        void MAudioBufferProcessor_BufferNeeded(BaseAudioBuffer output) {
            FeatchInput();
            this.RaiseOnBufferUpdate(output);
        }

        void SetBufferCount(int min, int max) {
            // Rejects min above max, then negative counts. Equal values are allowed: (2, 2) keeps
            // the defaults.
            if (min > max) {
                throw new System.Exception("Min buffer count can not be higher than ma: min " + min + " max " + max);
            }

            if (min < 0 || max < 0) {
                throw new System.IndexOutOfRangeException("Min or max buffer count can not be less than 0");
            }

            AudioBufferProcessor.MinBuffers = min;
            AudioBufferProcessor.MaxBuffers = max;
        }

        /// <summary>
        /// Each call makes new parameter objects and replaces the fields, so the handlers and
        /// UpdateParameters act on the newest ones.
        /// </summary>
        public override void GetGUIControls(List<ParameterProperties> uiControls) {
            bufferSizeProperty = new EnumParameter<BufferSizes>(null);
            bufferSizeProperty.OnValueChanged += (value) => {
                // Ignores the argument and reads EnumValue, cast to the sample count.
                this.SetBufferSize((int)bufferSizeProperty.EnumValue);
            };
            bufferSizeProperty.Label = "Buffer size";
            uiControls.Add(bufferSizeProperty);

            sampleRateProperty = new EnumParameter<SampleRates.Value>(null);
            sampleRateProperty.OnValueChanged += (value) => {
                this.SetSampleRate((int)sampleRateProperty.EnumValue);
            };
            sampleRateProperty.Label = "Sample rates";
            uiControls.Add(sampleRateProperty);

            int sampleRate;
            BufferSizes bufferSize;
            OnRequestUpdateParameters(out sampleRate, out bufferSize);
            // The int rate is cast straight to the enum, so a rate outside SampleRates.Value gives
            // an unnamed enum value.
            UpdateParameters((SampleRates.Value)sampleRate, bufferSize);
        }

        /// <summary>
        /// Needs GetGUIControls to have created both parameters first.
        /// </summary>
        void UpdateParameters(SampleRates.Value sampleRate, BufferSizes bufferSize) {
            sampleRateProperty.EnumValue = sampleRate;
            bufferSizeProperty.EnumValue = bufferSize;
        }
    }
}
