/*
 * Supplies latency and sample-rate slider controls to Windows renderer drivers and rebuilds the
 * driver whenever either one changes. Each slider is mapped to a getter and a setter. A setter
 * updates its field and display text, then stops, destroys, re-creates through SetupWasapi and
 * starts the driver. The sample rate is chosen by index from the list of common rates loaded in
 * GetGUIControls.
 */
using System.Collections.Generic;
using SoundEngine3.AudioIO;
using SoundEngine3.DataTypes;
using SoundEngine3.DspPlugins.Meta;

namespace WindowsNativeRenderers {
    public abstract class CommonWindowsRenderer : BaseAudioDriver {
        /// <summary>
        /// Latency in ms, taken from the slider as whole milliseconds.
        /// </summary>
        private int mMS; 
        private int mSR;
        /// <summary>
        /// Index into the list of common sample rates; mSR is set from it when the list is loaded and when the slider changes.
        /// </summary>
        private int mSRIndex = 4;
        
        private SampleRates mPossibeSampleRates;

        public CommonWindowsRenderer(string name)
            : base(name) {
        }

        public override void GetGUIControls(List<SoundEngine3.DspPlugins.Meta.ParameterProperties> uiControls) {
            // The rate list is loaded here. The setters are private and handed only to the
            // controls built here, so the list is loaded before either setter can run.
            mPossibeSampleRates = SampleRates.GetCommonSampleRates();
            mSR = mPossibeSampleRates[mSRIndex];
            bufferSizeProperty = new ParameterPropertiesMapper<object>(null, 0, GetLatency, SetLatency);
            bufferSizeProperty.MinValue = 10.0;
            bufferSizeProperty.MaxValue = 600.0;
            bufferSizeProperty.Label = "Latency";
            bufferSizeProperty.Display = mMS.ToString();
            uiControls.Add(bufferSizeProperty);

            sampleRateProperty = new ParameterPropertiesMapper<object>(null, 0, GetSampleRateIndex, SetSampleRateIndex);
            sampleRateProperty.MinValue = 0.0;
            // The slider covers indices 0 to Count - 1, so every position maps to a rate in the
            // list.
            sampleRateProperty.MaxValue = (double)(mPossibeSampleRates.Count - 1);
            sampleRateProperty.Label = "Sample rate";
            sampleRateProperty.Display = mSR.ToString();
            uiControls.Add(sampleRateProperty);
        }

        private ParameterProperties bufferSizeProperty;
        private ParameterProperties sampleRateProperty;

        /// <summary>
        /// Stops playback, releases the driver, creates it again with the current latency and rate,
        /// then starts it.
        /// </summary>
        private void ReSetupOnOwnThread() {
            Stop();
            Destroy();
            this.SetupWasapi(mMS, mSR);
            Start();
        }


        private double GetLatency(object instance, int index) {
            return mMS;
        }

        private void SetLatency(object obj, ParameterProperties sender, int index, double value) {
            // The cast truncates, so a slider value of 123.7 gives 123 ms.
            mMS = (int)value;
            sender.Display = mMS.ToString();
            ReSetupOnOwnThread();
        }

        private double GetSampleRateIndex(object instance, int index) {
            return mSRIndex;
        }

        private void SetSampleRateIndex(object obj, ParameterProperties sender, int index, double value) {
            // The index is truncated the same way before the rate is looked up.
            mSRIndex = (int)value;
            mSR = mPossibeSampleRates[mSRIndex];
            sender.Display = mSR.ToString();
            ReSetupOnOwnThread();
        }


        public abstract void SetupWasapi(int latencyMs, int sampleRate);

        public abstract void Destroy();
    }
}
