/*
 * Drives audio output through a native library whose entry points are bound by DllImport. The
 * constructor lists the native devices as SoundDevices and registers a buffer callback. Initialize
 * sets up the native side and then reads channel counts, buffer size and sample rate back from it.
 * From then on the native mixer thread calls OnBufferNeeded, which clears and fills the
 * AudioOutput channels from the AudioBufferProcessor and passes them on. Buffer-size and
 * sample-rate changes stop, dispose and reinitialize the native side under
 * SoundEngine.SoundLocker, then restart it if it was running.
 */
using SharpDepend;
using static SharpDepend.Manager;
using SoundEngine3;
using SoundEngine3.AudioIO;
using SoundEngine3.AudioProcessing;
using System.Runtime.InteropServices;
using Android.Media;
using Android.Content;
using Android.Content.PM;
using Android.Runtime;
using Java.Lang;
using SoundEngine3.Debug;
using AudioManager = Android.Media.AudioManager;

namespace Raltato.Droid.Wrappers
{
    class OpenSLESRenderer : CommonRenderer
    {
        private const string DLL = "libPrireNexSoundEngineNativeLib";

        /*
        * Get DLL Infos
        */
        [DllImport(DLL, EntryPoint = "GetInfo")]
        static extern int GetInfo();

        /*
        * Init: Here you can setup stuff
        */
        [DllImport(DLL, EntryPoint = "NativeInitialize")]
        static extern void NativeInitialize(uint sampleRate, uint bufferSize);

        /*
        * Start: Start playback
        */
        [DllImport(DLL, EntryPoint = "NativeStart")]
        static extern void NativeStart();

        /*
        * Stop: Stops playback
        */
        [DllImport(DLL, EntryPoint = "NativeStop")]
        static extern void NativeStop();

        [DllImport(DLL,  EntryPoint = "NativeDispose")]
        static extern void NativeDispose();

        /// <summary>
        /// The native library calls this Cdecl delegate each time it needs audio.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void BufferCallback();
        [DllImport(DLL, EntryPoint = "NativeSetBufferCallback")]
        static extern void NativeSetBufferCallback(BufferCallback bufferCallback);


        /// <summary>
        /// Receives a reference to the first element of each channel array. The marshaller pins the
        /// arrays for the call, so the native code sees them as pointers.
        /// </summary>
        [DllImport(DLL, EntryPoint = "NativeWritebuffer")]
        static extern void NativeWritebuffer(ref double left, ref double right);


        [DllImport(DLL, EntryPoint = "NativeGetSampleRate")]
        static extern int NativeGetSampleRate();

        [DllImport(DLL, EntryPoint = "NativeGetBufferSize")]
        static extern int NativeGetBufferSize();

        [DllImport(DLL, EntryPoint = "NativeGetOutputChannels")]
        static extern int NativeGetOutputChannels();

        [DllImport(DLL, EntryPoint = "NativeGetOInputChannels")]
        static extern int NativeGetOInputChannels();

        [DllImport(DLL, EntryPoint = "NativeGetDevices")]
        static extern int NativeGetDevices();

        [DllImport(DLL, EntryPoint = "NativeGetDeviceNameLength")]
        static extern int NativeGetDeviceNameLength(int deviceIndex);

        /// <summary>
        /// The caller allocates a byte array of the length reported for that device and passes its
        /// first element, which the native code fills.
        /// </summary>
        [DllImport(DLL, EntryPoint = "NativeGetDeviceNameString")]
        static extern void NativeGetDeviceNameString(int deviceIndex, ref byte stringArray);

        [DllImport(DLL, EntryPoint = "NativeSetDevide")]
        static extern int NativeSetDevide(int deviceIndex);

        uint mSampleRate, mBufferSize;

        /// <summary>
        /// Holds the delegate for the renderer's lifetime. The native library keeps only a function
        /// pointer, and the GC could collect an unreferenced delegate, which would break the
        /// callback.
        /// </summary>
        BufferCallback mBufferCallback;

        double[] mBuffer;

        public OpenSLESRenderer(MainActivity activity) : base("OpenSLES")
        {
            var packageManager = activity.PackageManager;

            var featureSampleRatePro = packageManager.HasSystemFeature(PackageManager.FeatureAudioPro);
            var featureLowLatency = packageManager.HasSystemFeature(PackageManager.FeatureAudioLowLatency);

            // Use mixing rate that matches native Android mixing
            AudioManager audioManager = (AudioManager)activity.GetSystemService(Context.AudioService);
            string sampleRateProp = audioManager.GetProperty(Android.Media.AudioManager.PropertyOutputSampleRate);
            // uint.Parse throws if the property is missing or not numeric. A reported 0 falls back
            // to 44100.
            mSampleRate = uint.Parse(sampleRateProp);

            if (mSampleRate == 0)
                mSampleRate = 44100;

            string framesPerBufferProp = audioManager.GetProperty(Android.Media.AudioManager.PropertyOutputFramesPerBuffer);

            // For example, 256 frames per buffer gives 2304, but the next line replaces it with
            // 2048.
            mBufferSize = uint.Parse(framesPerBufferProp) * 9;

            //resize, for performance issues
            mBufferSize = 2048;

            var devices = NativeGetDevices();

            // Each native index becomes the DeviceIdentifier of its SoundDevice, and
            // SetSoundDevice passes it back unchanged.
            for (int deviceIndex = 0; deviceIndex < devices; deviceIndex++)
            {
                var deviceNameLength = NativeGetDeviceNameLength(deviceIndex);
                byte[] st = new byte[deviceNameLength];
                // Indexing st[0] needs a name length of at least 1. A zero-length name throws
                // here.
                NativeGetDeviceNameString(deviceIndex, ref st[0]);
                string deviceName = "OpenSLES - " + System.Text.Encoding.UTF8.GetString(st);

                AddSoundDevice(new SoundDevice(deviceName, this, deviceIndex));
            }

            mBuffer = new double[mBufferSize];

            mBufferCallback = OnBufferNeeded;
            NativeSetBufferCallback(mBufferCallback);

            // No input channels are exposed, and FeatchInput does nothing.
            AudioInput.SetChannels(0);
        }

        private static object Locker = new object();

        // Called each time the mixer thread needs more audio
        private void OnBufferNeeded()
        {
            // Runs on the native mixer thread and expects AudioOutput to have two or more
            // channels.
            var uiBuffer = AudioOutput;

            double[] l = uiBuffer.Channels[0].Samples;
            double[] r = uiBuffer.Channels[1].Samples;

            // Clears both channels so the processor fills them starting from silence instead of
            // leftover samples.
            SoundLib.ClearAudio(l, 0, l.Length);
            SoundLib.ClearAudio(r, 0, r.Length);

            AudioBufferProcessor.GetBuffer(uiBuffer);

            NativeWritebuffer(ref l[0], ref r[0]);
        }

        public override void Dispose()
        {
        }

        /// <summary>
        /// NativeInitialize must come first, because OutputChannels, PreferredBufferSize,
        /// InputChannels and SampleRate are all queried from the native library afterwards.
        /// </summary>
        public override void Initialize(int bufferSize, int sampleRate)
        {
            mBufferSize = (uint)bufferSize;
            mSampleRate = (uint)sampleRate;

            NativeInitialize(mSampleRate, mBufferSize);
            AudioOutput.SetChannels(OutputChannels, PreferredBufferSize);
            RaiseOnBufferSizeChanged(MinimumBufferSize, MaximumBufferSize, PreferredBufferSize);
            RaiseOnInputChannelChanged(InputChannels);
            RaiseOnOutputChannelChanged(OutputChannels);
            RaiseOnSampleRateChanged(SampleRate);

            AudioBufferProcessor.Config(OutputChannels, PreferredBufferSize);
        }

        /// <summary>
        /// A null device disposes the native side and selects index -1. Any other device selects
        /// its own native index.
        /// </summary>
        public override void  SetSoundDevice(SoundDevice soundDevice)
        {
            if (soundDevice == null)
            {
                NativeDispose();
                NativeSetDevide(-1);
                return;
            }

            NativeSetDevide((int)soundDevice.DeviceIdentifier);
        }

        public override void Start()
        {
            // Sets the flag before starting, so a buffer-size change during startup restarts
            // playback.
            mRunning = true;
            AudioBufferProcessor.Start();
            NativeStart();
        }

        public override void Stop()
        {
            AudioBufferProcessor.Stop();
            NativeStop();

            mRunning = false;
        }

        /// <summary>
        /// Follows the order stop, dispose, reinitialize under lock, restart. The processor is
        /// stopped only if it was running, but the native side is stopped and disposed every time.
        /// </summary>
        protected override void SetBufferSize(int size)
        {
            if (mBufferSize != size)
            {
                if (mRunning) AudioBufferProcessor.Stop();
                NativeStop();
                NativeDispose();

                // Holds SoundEngine.SoundLocker, so other code that takes the same lock does not
                // run while the channel buffers are resized.
                lock (SoundEngine.SoundLocker)
                {
                    mBufferSize = (uint)size;
                    NativeInitialize(mSampleRate, mBufferSize);

                    foreach (var channel in AudioInput.Channels)
                        channel.SetBufferSize(PreferredBufferSize);

                    foreach (var channel in AudioOutput.Channels)
                        channel.SetBufferSize(PreferredBufferSize);

                    // All three values are the same because Minimum and Maximum both return
                    // PreferredBufferSize, which is read back from the native library after it is
                    // reinitialized.
                    RaiseOnBufferSizeChanged(PreferredBufferSize, PreferredBufferSize, PreferredBufferSize);

                    AudioBufferProcessor.Config(OutputChannels, PreferredBufferSize);
                }

                if (mRunning)
                {
                    AudioBufferProcessor.Start();
                    NativeStart();
                }
            }
        }

        protected override void SetSampleRate(int sampleRate)
        {
            // Compares the uint field with the int argument after both are widened to long, so a
            // negative rate always counts as a change.
            if (mSampleRate != sampleRate)
            {
                NativeStop();
                NativeDispose();
                if (mRunning) AudioBufferProcessor.Stop();

                lock (SoundEngine.SoundLocker)
                {
                    mSampleRate = (uint)sampleRate;
                    NativeInitialize(mSampleRate, mBufferSize);

                    AudioInput.SampleRate = sampleRate;
                    AudioOutput.SampleRate = sampleRate;
                    RaiseOnSampleRateChanged(sampleRate);
                }

                if (mRunning)
                {
                    AudioBufferProcessor.Start();
                    NativeStart();
                }
            }
        }

        /// <summary>
        /// Reports the cached fields, not the native queries. For example, 2048 becomes the
        /// BufferSizes value 2048.
        /// </summary>
        protected override void OnRequestUpdateParameters(out int sampleRate, out BufferSizes bufferSize)
        {
            sampleRate = (int)mSampleRate;
            bufferSize = (BufferSizes)mBufferSize;
        }

        protected override void FeatchInput()
        {
        }

        private bool mRunning = false;


        public override int InputChannels => NativeGetOInputChannels();

        public override int MaximumBufferSize => PreferredBufferSize;

        public override int MinimumBufferSize => PreferredBufferSize;

        public override int OutputChannels => NativeGetOutputChannels();

        /// <summary>
        /// Each read calls into the native library. The same holds for the channel counts and
        /// SampleRate.
        /// </summary>
        public override int PreferredBufferSize => NativeGetBufferSize();

        public override double SampleRate => NativeGetSampleRate();

        public override bool Started => mRunning;
    }
}
