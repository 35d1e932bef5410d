/*
 * A named channel whose buffer size is the length of its sample array, allocated by SetBufferSize.
 */
namespace SoundEngine3.AudioProcessing {
    public class Channel {
        SoundEngine3.Debug.InstanceCounter ICOUNTER;

        public int BufferSize {
            // Needs SetBufferSize to have run, since Samples starts null.
            get { return Samples.Length; }
        }

        public string Name { get; set; }
        public double[] Samples { get; private set; }

        public Channel() {
            ICOUNTER = new SoundEngine3.Debug.InstanceCounter(this);
        }

        public void SetBufferSize(int samples) {
            // Reallocating gives zeroed samples. Calls with the same size keep the existing
            // samples.
            if (Samples == null || Samples.Length != samples) {
                Samples = new double[samples];
            }
        }

        /// <summary>
        /// Adds the other channel sample by sample. It must be at least as long as this one.
        /// </summary>
        internal void Merge(Channel channelSecond) {
            for (int s = this.BufferSize - 1; s >= 0; --s) {
                this.Samples[s] += channelSecond.Samples[s];
            }
        }
    }
}
