/*
 * Bridges a native audio engine, bound by DllImport, to the sound engine's buffer processor.
 * Initialize deletes any existing engine, registers a managed callback and creates a new engine
 * handle with the requested rate and buffer size. For each native request, the callback pulls a
 * buffer from the processor and has an AudioVariableFeeder write it into the interleaved 16-bit
 * array the native code supplied. The reported format is fixed at stereo, 1024 frames and 44100
 * Hz, and the setters for buffer size, sample rate and device do nothing.
 */
using System;
using SoundEngine3;
using SoundEngine3.AudioProcessing;
using SoundEngine3.AudioIO;
using System.Diagnostics;
using static SharpDepend.Manager;
using SharpDepend;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Raltato.Droid.Wrappers
{
    class SuperpoweredAudioAdapter : CommonRenderer
    {
        /// <summary>
        /// Built around AudioBufferProcessor in Initialize. The callback uses it to turn processed
        /// output into the interleaved short buffer the native code asks for.
        /// </summary>
        AudioVariableFeeder feeder;
        /// <summary>
        /// Native engine handle. Zero means none exists, and Dispose and Initialize delete the
        /// engine and reset the handle.
        /// </summary>
        IntPtr m_superpoweredEngine;
        /// <summary>
        /// Holds the delegate so the GC does not collect it while the native library holds a
        /// pointer to it.
        /// </summary>
        audioProcessingCallback m_audioCallback;

        public SuperpoweredAudioAdapter() : base("Superpowered")
        {
            AddSoundDevice(new SoundDevice("Powered", this, "Default"));
        }

        public override int InputChannels => 0;

        public override int MaximumBufferSize => PreferredBufferSize;

        public override int MinimumBufferSize => PreferredBufferSize;

        public override int OutputChannels => 2;

        /// <summary>
        /// These fixed values are what OnRequestUpdateParameters reports, whatever arguments
        /// Initialize received.
        /// </summary>
        public override int PreferredBufferSize => 1024;

        public override double SampleRate => 44100;

        public override bool Started => m_started;

        public override void Dispose()
        {
            if(m_superpoweredEngine != IntPtr.Zero)
            {
                Android_SuperpoweredAudio_Delete(m_superpoweredEngine);
                m_superpoweredEngine = IntPtr.Zero;
            }
        }

        public override void Initialize(int bufferSize, int sampleRate)
        {
            feeder = new AudioVariableFeeder(AudioBufferProcessor);

            // Deletes the previous engine, so Initialize can be called again.
            if (m_superpoweredEngine != IntPtr.Zero)
                Android_SuperpoweredAudio_Delete(m_superpoweredEngine);

            AudioOutput.SetChannels(OutputChannels, PreferredBufferSize);

            m_audioCallback = OnAudioProcessingCallback;
            // The callback is registered before the engine is created, so the first native request
            // already has a handler.
            Android_SuperpoweredAudio_SetAudioCallback(m_audioCallback);

            m_superpoweredEngine = Android_SuperpoweredAudio_Create(sampleRate, bufferSize);
        }

        public override void SetSoundDevice(SoundDevice soundDevice)
        {
        }

        /// <summary>
        /// Only changes the flag Started reports. Nothing here starts or stops the native engine.
        /// </summary>
        public override void Start()
        {
            m_started = true;
        }

        public override void Stop()
        {
            m_started = false;
        }

        protected override void FeatchInput()
        {
        }

        protected override void OnRequestUpdateParameters(out int sampleRate, out BufferSizes bufferSize)
        {
            sampleRate = (int)SampleRate;
            bufferSize = (BufferSizes)PreferredBufferSize;
        }

        protected override void SetBufferSize(int bufferSize)
        {
        }

        protected override void SetSampleRate(int sampleRate)
        {
        }

        private bool m_started;

        public delegate bool audioProcessingCallback(IntPtr clientdata, short[] audioIO, // << buffer of interleaved samples, 16 bit, range -32768 .. 32767
                                                           int numberOfSamples, // << multiplay with the number of channels (2 for stereo) for the buffer size in short ints
                                                           int samplerate   // << current sample rate in Hz
        );

        bool OnAudioProcessingCallback(IntPtr clientdata, short[] audioIO, // << buffer of interleaved samples, 16 bit, range -32768 .. 32767
                                                           int numberOfSamples, // << multiplay with the number of channels (2 for stereo) for the buffer size in short ints
                                                           int samplerate   // << current sample rate in Hz
        )
        {
            // Fills input (a no-op here), raises the buffer update for AudioOutput, then has the
            // feeder write numberOfSamples frames into audioIO.
            FeatchInput();

            RaiseOnBufferUpdate(AudioOutput);

            feeder.Process(AudioOutput, null, 0, audioIO, numberOfSamples);

            // Always returns true, after every buffer.
            return true;
        }

        private const string DLL = "libPrireNexSoundEngineNativeLib";

        [DllImport(DLL, EntryPoint = "Android_SuperpoweredAudio_Create")]
        public static extern IntPtr Android_SuperpoweredAudio_Create(int samplerate, int bufferSize);

        [DllImport(DLL, EntryPoint = "Android_SuperpoweredAudio_Delete")]
        public static extern void Android_SuperpoweredAudio_Delete(IntPtr ptr);

        [DllImport(DLL, EntryPoint = "Android_SuperpoweredAudio_SetAudioCallback")]
        public static extern void Android_SuperpoweredAudio_SetAudioCallback(audioProcessingCallback ptr);

        [DllImport(DLL, EntryPoint = "Android_SuperpoweredAudio_Start")]
        public static extern void Android_SuperpoweredAudio_Start(IntPtr ptr);

        [DllImport(DLL, EntryPoint = "Android_SuperpoweredAudio_Stop")]
        public static extern void Android_SuperpoweredAudio_Stop(IntPtr ptr);
    }
}
