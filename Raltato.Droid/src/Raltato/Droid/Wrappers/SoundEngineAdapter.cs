/*
 * Plays audio through an Android AudioTrack and records it through an AudioRecord. The constructor
 * picks the first recording setup that initializes, creates the track and registers one sound
 * device. Start pre-fills the track and then starts a writer thread. That thread loops
 * WriteBuffer, which gets a stereo buffer from the AudioBufferProcessor, packs it as interleaved
 * 16-bit PCM and writes it to the track. Recording runs on its own thread, which feeds samples
 * into RecordHelper, and FeatchInput drains them into input channel 0. Buffer-size and sample-rate
 * changes stop and release the track, reconfigure, build a new track and start again.
 */
using System;
using System.Linq;
using Android.Media;
using Android.Text;
using System.Diagnostics;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using SoundEngine3.AudioProcessing;
using SoundEngine3.AudioIO;
using SharpDepend;
using static SharpDepend.Manager;
using SoundEngine3;
using SoundEngine3.Debug;
using Log = SoundEngine3.Debug.Log;
using AudioManager = Android.Media.AudioManager;

namespace Raltato.Droid.Wrappers
{
    class SoundEngineAdapter : CommonRenderer
    {
        AudioTrack mAudioTrack = null;
        AudioRecord mAudioRecord = null;

        int mBufferSize = 4096;
        int mSampleRate = 44100;
        /// <summary>
        /// FindAudioRecord overwrites this with the minimum buffer size of each combination it
        /// tries.
        /// </summary>
        int mRecordBufferSizeInBytes = 2048;

        bool mRunning = false;
        Java.Lang.Thread mWriterThread;
        SoundDevice mLocalSoundDevice;

        /// <summary>
        /// Recording sample rates are tried in this order, and the first one that gives an
        /// initialized AudioRecord is kept.
        /// </summary>
        static int[] mSampleRates = new int[] { 48000,44100, 22050, 11025, 8000 };


        public SoundEngineAdapter(MainActivity activity) : base("AudioTrack")
        {
            var packageManager = activity.PackageManager;

            var featureSampleRatePro = packageManager.HasSystemFeature(PackageManager.FeatureAudioPro);
            var featureLowLatency = packageManager.HasSystemFeature(PackageManager.FeatureAudioLowLatency);

            // Use mixing rate that matches native Android mixing
            AudioManager audioManager = (AudioManager)activity.GetSystemService(Context.AudioService);

            var sampleRate = 44100;

            mSampleRate = sampleRate;


            // Is null when no combination works. Input setup is then skipped, and recording calls
            // would fail on the null record.
            mAudioRecord = FindAudioRecord();


            if (mAudioRecord != null)
            {
                RecordHelper.SetupRecording(mAudioRecord.SampleRate);

                AudioInput.SetChannels(1, PreferredBufferSize);
                AudioInput.Channels[0].Name = "Default mic";

                // Registers the single mic input, which is tied to input channel 0.
                var audioInput = new AudioInput(this, AudioInput.Channels[0], "Default mic");

                AddInput(audioInput);
            }


            // Uses the defaults at this point, 44100 Hz and 4096 frames, because both properties
            // read the fields.
            SetupAudioTrack((int)SampleRate, PreferredBufferSize);

            mLocalSoundDevice = new SoundDevice("AudioTrack", this, null);
            AddSoundDevice(mLocalSoundDevice);

            if (mAudioRecord != null)
            {
                AudioInput.SetChannels(AudioInput.Channels.Length, PreferredBufferSize);
            }
        }

        /// <summary>
        /// Returns false and shows a warning if the AudioTrack constructor throws. In that case
        /// mAudioTrack keeps its previous reference, which is null after Dispose.
        /// </summary>
        private bool SetupAudioTrack(int sampleRate, int bufferSize)
        {
           
            try
            {
                // The size in bytes is frames × 2 channels × 2 bytes × 2. For example, 4096 gives
                // 32,768, which holds two WriteBuffer calls of 16,384 bytes each.
                mAudioTrack = new AudioTrack(Stream.Music,
                        sampleRate, ChannelOut.Stereo,
                        Android.Media.Encoding.Pcm16bit,
                        (bufferSize * OutputChannels * sizeof(ushort)* 2), 
                        AudioTrackMode.Stream);
            }
            catch (Exception)
            {
                DialogManager.Show("Not supported audio setting.", "Audio", DialogIcon.Warning);
                return false;
            }

            return true;
        }

        public AudioRecord FindAudioRecord()
        {
            var audioEncodings = new Android.Media.Encoding[] {Android.Media.Encoding.Pcm16bit, Android.Media.Encoding.Pcm8bit };
            var channels = new ChannelIn[] {  ChannelIn.Mono };

            foreach (var audioEncoding in audioEncodings)
            {
                // This loop variable hides the mSampleRate field, so searching does not change the
                // playback rate.
                foreach (var mSampleRate in mSampleRates)
                {
                    foreach (var channel in channels)
                    {
                        try
                        {
                            // A result of zero or less marks an unsupported combination, which is
                            // skipped.
                            mRecordBufferSizeInBytes = AudioRecord.GetMinBufferSize(mSampleRate, channel, audioEncoding);

                            if (mRecordBufferSizeInBytes > 0)
                            {

                                // Sized at half the byte count, for example 3,584 bytes gives
                                // 1,792 shorts. The same halving is used for 8-bit encoding, and
                                // RecordingThread reads into this array.
                                recordingData = new short[mRecordBufferSizeInBytes / 2];

                                if (mRecordBufferSizeInBytes > 0)
                                {
                                    AudioRecord audioRecord = new AudioRecord
                                    (
                                        AudioSource.Default, mSampleRate,
                                    channel, audioEncoding, mRecordBufferSizeInBytes
                                    );

                                    // A record that does not reach Initialized is left behind, and
                                    // the next combination is tried.
                                    if (audioRecord.State == State.Initialized)
                                        return audioRecord;
                                }
                            }
                        }
                        catch (Exception e)
                        { }
                    }
                }
            }

            return null;
        }

        public override int MinimumBufferSize => mBufferSize;

        public override int MaximumBufferSize => mBufferSize;

        public override int PreferredBufferSize => mBufferSize;

        public override double SampleRate => mSampleRate;

        public override int InputChannels => AudioInputs.Count;

        public override int OutputChannels => 2; // vir altyd 2 vir audio track

        /// <summary>
        /// Throws once Dispose has set mAudioTrack to null.
        /// </summary>
        public override bool Started => mAudioTrack.PlayState == PlayState.Playing;

        public override void Initialize(int bufferSize, int sampleRate)
        {
            mBufferSize = bufferSize;
            mSampleRate = sampleRate;

            // Drops pending recorded samples, so input from before the reconfiguration is not
            // mixed into the new buffers.
            RecordHelper.ClearInput();

            AudioInput.SetChannels(1, PreferredBufferSize);

            AudioOutput.SetChannels(OutputChannels, PreferredBufferSize);
            RaiseOnBufferSizeChanged(MinimumBufferSize, MaximumBufferSize, PreferredBufferSize);
            RaiseOnInputChannelChanged(InputChannels);
            RaiseOnOutputChannelChanged(OutputChannels);
            RaiseOnSampleRateChanged(SampleRate);

            // Sets RecordHelper up for the new output rate, so recorded input arriving at the
            // record's own rate is handed out against this rate.
            RecordHelper.SetupOutput(sampleRate);

            AudioBufferProcessor.Config(OutputChannels, PreferredBufferSize);

            
        }

        public override void SetSoundDevice(SoundDevice soundDevice)
        {
        }

        /// <summary>
        /// Sets mRunning even when the processor is already started. In that case no new thread or
        /// track playback is begun.
        /// </summary>
        public override void Start()
        {
            mRunning = true;

            if (!AudioBufferProcessor.IsStarted)
            {
                // Holds one interleaved 16-bit stereo block. For example, 4096 frames × 2 channels
                // × 2 bytes gives 16,384 bytes.
                buffer = new byte[PreferredBufferSize * OutputChannels* sizeof(ushort)];

                bool flag = false;
                // Two blocks are queued before Play so the track has data ready when playback
                // begins.
                WriteBuffer(ref flag, true);
                WriteBuffer(ref flag, true);

                AudioBufferProcessor.Start();
                mAudioTrack.Play();

                // Priority 10 is the highest Java thread priority.
                mWriterThread = new Java.Lang.Thread(new Action(RunThread), "AudioTrack")
                {
                    Priority = 10
                };
                mWriterThread.Start();
            }
        }

        public override void Stop()
        {
            if (mRunning)
            {
                // Cleared first so RunThread's loop ends. Stopping the track also ends it through
                // PlayState, and Join then waits for the thread to exit.
                mRunning = false;
                AudioBufferProcessor.Stop();
                mAudioTrack.Stop();
                mWriterThread?.Join();
                mWriterThread = null;
            }
        }

        private void RecordingThread()
        {
            // Reads at most 256 shorts per pass, or fewer if the record buffer is smaller.
            var nr = Math.Min(recordingData.Length, 256);

            while (mAudioRecord != null &&
                mAudioRecord.State == State.Initialized &&
                mAudioRecord.RecordingState == RecordState.Recording)
            {
                var nr1 = mAudioRecord.Read(recordingData, 0, nr);

                lock (RecordHelper)
                {

                    for (int i = 0; i < nr1; i++)
                        RecordHelper.FillInputLockfree(recordingData[i] * (1.0 / short.MaxValue));
                }
            }
        }

        /// <summary>
        /// Fills input channel 0 while recording. After recording stops it clears the input once,
        /// and the recording flag keeps later calls from clearing it again.
        /// </summary>
        protected override void FeatchInput()
        {
            if (mAudioRecord != null &&
                mAudioRecord.State == State.Initialized &&
                mAudioRecord.RecordingState == RecordState.Recording)
            {
                recording = true;
                RecordHelper.FillOutput(AudioInput.Channels[0].Samples);
            }
            else
            {
                if (recording)
                {
                    AudioInput.Clear();
                    recording = false;
                }
            }
        }

        void RunThread()
        {
            bool flag = false;

            // Loops until Stop clears mRunning or the track leaves the playing state. Each pass
            // blocks in Write until the track has room.
            while (mRunning && mAudioTrack.PlayState == PlayState.Playing)
            {
                WriteBuffer(ref flag, false);
            }
        }

        byte[] buffer;
        short[] recordingData;
        private bool recording;
        private long runningSamples;

        unsafe void WriteBuffer(ref bool flag, bool force)
        {
            var uiBuffer = AudioOutput;
            // Clears the output channels so the processor fills them from silence.
            uiBuffer.Clear();

            var l = uiBuffer.Channels[0].Samples;
            var r = uiBuffer.Channels[1].Samples;

            AudioBufferProcessor.GetBuffer(uiBuffer);

            fixed (byte* y = buffer)
            {
                byte* ptr = y;

                int ii = -1;

                for (int cc = l.Length, c = 0; c < cc; c++)
                {
                    // Scales by 16383 and truncates. For example, 0.5 gives 8191 and -1.0 gives
                    // -16383. The clamp keeps the value within -16384..16383.
                    var ww = (short)(l[c] * 16383.0);

                    if (ww > 16383)
                        ww = 16383;
                    else if (ww < -16384)
                        ww = -16384;

                    // Stores the low byte and then the high byte, which is little-endian 16-bit
                    // PCM, with left then right for each frame.
                    ptr[++ii] = (byte)(ww);
                    ptr[++ii] = (byte)(ww >> 8);

                    ww = (short)(r[c] * 16383.0);

                    if (ww > 16383)
                        ww = 16383;
                    else if (ww < -16384)
                        ww = -16384;

                    ptr[++ii] = (byte)(ww);
                    ptr[++ii] = (byte)(ww >> 8);
                }
            }

            
            // Adds the byte count the track reports as written.
            runningSamples += mAudioTrack.Write(buffer, 0, buffer.Length);
        }



        IThread thread;

        protected override void OnStartRecording(AudioInput audioInput)
        {
            var audioRecord = mAudioRecord;

            Log.Debug(this, $"Start AudioRecord: {audioRecord.AudioFormat}, {audioRecord.AudioSource}, {audioRecord.ChannelConfiguration}, {audioRecord.SampleRate}, {PreferredBufferSize}");

            audioRecord.StartRecording();

            // Checks that the recorder reports Recording before starting the reader thread, whose
            // loop exits as soon as that state is lost.
            if (mAudioRecord == null || mAudioRecord.State != State.Initialized || mAudioRecord.RecordingState != RecordState.Recording)
                return;

            thread = ThreadManager.CreateThread("AudioTrack Recorder", new Action(RecordingThread));
            thread.Start();
        }

        protected override void OnStopRecording(AudioInput audioInput)
        {
            // Clears buffered input before stopping. The Join then waits for RecordingThread,
            // whose loop exits once the record is no longer recording.
            RecordHelper.ClearInput();
            mAudioRecord.Stop();

            thread?.Join();
        }

        public override void Dispose()
        {
            // Releases the native track, and the field is set to null. Started and Stop must not
            // be used until SetupAudioTrack creates a new track.
            mAudioTrack.Flush();
            mAudioTrack.Release();
            mAudioTrack = null;
        }

        /// <summary>
        /// Stops playback and releases the track, resizes the channels under
        /// SoundEngine.SoundLocker, then reinitializes, builds a new track and starts again.
        /// </summary>
        protected override void SetBufferSize(int size)
        {
            if (mBufferSize != size)
            {
                Stop();
                Dispose();

                lock (SoundEngine.SoundLocker)
                {
                    mBufferSize = size;

                    foreach (var channel in AudioInput.Channels)
                        channel.SetBufferSize(PreferredBufferSize);

                    foreach (var channel in AudioOutput.Channels)
                        channel.SetBufferSize(PreferredBufferSize);

                    RaiseOnBufferSizeChanged(PreferredBufferSize, PreferredBufferSize, PreferredBufferSize);

                    AudioBufferProcessor.Config(OutputChannels, PreferredBufferSize);
                }

                Initialize(mBufferSize, mSampleRate);
                SetupAudioTrack(mSampleRate, mBufferSize);

                Start();
                
            }
        }

        protected override void SetSampleRate(int sampleRate)
        {
            if (mSampleRate != sampleRate)
            {
                // Keeps the previous rate so that, if the track cannot be built at the new rate,
                // the loop retries with the old one.
                var back = mSampleRate;
                mSampleRate = sampleRate;
                Stop();
                Dispose();

                while (true)
                {
                    lock (SoundEngine.SoundLocker)
                    {
                        // The rate, RecordHelper, channel rates and the change event are all
                        // updated under SoundEngine.SoundLocker before the track is rebuilt.
                        mSampleRate = sampleRate;
                        RecordHelper.SetupOutput(sampleRate);
                        AudioInput.SampleRate = sampleRate;
                        AudioOutput.SampleRate = sampleRate;
                        RaiseOnSampleRateChanged(sampleRate);
                    }

                    Initialize(mBufferSize, mSampleRate);

                    if (SetupAudioTrack(mSampleRate, mBufferSize))
                        break;
                    else
                        sampleRate = back;
                }

                Start();
            }
        }

        protected override void OnRequestUpdateParameters(out int sampleRate, out BufferSizes bufferSize)
        {
            sampleRate = mSampleRate;
            bufferSize = (BufferSizes)mBufferSize;
        }
    }
}
