/*
 * Keeps the mixer's channels and drives their per-buffer mixing. Every channel, the master
 * included, is registered in the engine's identity table and DSP list, and each new user channel
 * is routed into the master. Process runs the engine's used synthesizers on a worker processor and
 * waits for them to finish. It then lets the master pull the mix into the buffer, optionally
 * records the result, and clears every channel's processed flag. Creating and removing channels
 * take the engine's sound lock; the format-change methods apply to the master first and then to
 * each user channel.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using SoundEngine3.AudioFile;
using SoundEngine3.AudioProcessing;
using SoundEngine3.Internal;

namespace SoundEngine3.AudioContent
{
    public class MixerBoard: InternalManager, IAudioProcessor, IDisposable
    {
        //This threaded processor is not part of the mixer board process
        //it is invoked before the mixer board in the SoundEngine update.
        //it is used only to process synthesizers
        private ThreadedProcessor mThreadedProcessor = new ThreadedProcessor();
        /// <summary>
        /// User-created channels only, without the master; their order sets GetDefault and the
        /// 1-based indices from GetMixerChannelIndex.
        /// </summary>
        private List<MixerChannel> mMixerChannels;
        /// <summary>
        /// Reused scratch list: filled from UsedSynthesizers on each buffer and cleared once the
        /// threaded pass is done, so no new list is built per call.
        /// </summary>
        private List<DspPlugins.BaseDspPluginInstance> mTempSynthesizers = new List<DspPlugins.BaseDspPluginInstance>();
        private ReadOnlyCollection<MixerChannel> mMixerChannelsReadOnly;
        /// <summary>
        /// Holds every channel made by _CreateMixerChannel, so unlike mMixerChannels it includes
        /// the master.
        /// </summary>
        private List<MixerChannel> mAllMixerChannels;
        private ReadOnlyCollection<MixerChannel> mAllMixerChannelsReadOnly;
        /// <summary>
        /// Membership set that RemoveChannel consults; it also contains the master.
        /// </summary>
        private HashSet<MixerChannel> mHashedMixerChannels;
        private StringBuilder mCorrectNameBuilder;

        internal ThreadedProcessor ThreadedProcessor
        {
            get { return mThreadedProcessor; }
        }
        private AudioBase mRecordedAudio = null;
        public MixerChannel MasterMixerChannel
        {
            get;
            private set;
        }
        public ReadOnlyCollection<MixerChannel> MixerChannels
        {
            get { return mMixerChannelsReadOnly; }
        }
        public ReadOnlyCollection<MixerChannel> AllMixerChannels
        {
            get { return mAllMixerChannelsReadOnly; }
        }
        /// <summary>
        /// When this is not null, Process appends each finished buffer at the recording's current
        /// Length.
        /// </summary>
        public AudioBase RecordedFinalAudio
        {
            get
            {
                return mRecordedAudio;
            }
            set
            {
                mRecordedAudio = value;
            }
        }
        public event EventOnAddedMixerChannel OnAddedMixerChannel;
        public event EventOnRemovedMixerChannel OnRemovedMixerChannel;

        /// <summary>
        /// The master goes through _CreateMixerChannel, so it is registered and listed in
        /// mAllMixerChannels but kept out of mMixerChannels; it is never routed to itself, and the
        /// constructor sets no buffer size on it.
        /// </summary>
        public MixerBoard(SoundEngine soundengine)
            : base(soundengine.SoundEngineContext)
        {
            mCorrectNameBuilder = new StringBuilder(64);
            mMixerChannels = new List<MixerChannel>(32);
            mMixerChannelsReadOnly = new ReadOnlyCollection<MixerChannel>(mMixerChannels);
            mAllMixerChannels = new List<MixerChannel>(32);
            mAllMixerChannelsReadOnly = new ReadOnlyCollection<MixerChannel>(mAllMixerChannels);
            mHashedMixerChannels = new HashSet<MixerChannel>();

            MasterMixerChannel = _CreateMixerChannel("Master");
            MasterMixerChannel.Color = -10551304;
        }
        /// <summary>
        /// Under the sound lock the channel is registered, given the preferred buffer size and
        /// routed into the master. OnAddedMixerChannel is then raised while the lock is still held.
        /// </summary>
        public MixerChannel CreateMixerChannel(string name)
        {
            lock (SoundEngineContext.SoundLocker)
            {
                MixerChannel mixerChannel = _CreateMixerChannel(name);

                mMixerChannels.Add(mixerChannel);
                mixerChannel.ChangeBufferSize(SoundEngineContext.SoundEngine.AudioManager.PreferredBufferSize);
                mixerChannel.AddOuputTo(MasterMixerChannel);

                if (OnAddedMixerChannel != null)
                {
                    OnAddedMixerChannel(mixerChannel);
                }

                return mixerChannel;
            }
        }
        /// <summary>
        /// Registration shared by the master and user channels: an identity first, then the DSP
        /// list, the hash set and the all-channels list. It takes no lock itself.
        /// </summary>
        private MixerChannel _CreateMixerChannel(string name)
        {
            MixerChannel mixerChannel = new MixerChannel(SoundEngineContext.SoundEngine, name);

            SoundEngineContext.SoundEngine.mAllParameterizedAudioInstances.GetNewIdentity(mixerChannel);
            SoundEngineContext.SoundEngine.mAllDsp.Add(mixerChannel);
            mHashedMixerChannels.Add(mixerChannel);
            mAllMixerChannels.Add(mixerChannel);

            return mixerChannel;
        }
        /// <summary>
        /// Throws for null, for the master, and for a channel not in the hash set. Otherwise it
        /// unregisters the channel everywhere, clears its effects, releases its identity and
        /// detaches its outputs.
        /// </summary>
        public void RemoveChannel(MixerChannel channel)
        {
            lock (SoundEngineContext.SoundLocker)
            {
                if (channel == null)
                {
                    throw new ArgumentNullException("channel");
                }
                if (channel == MasterMixerChannel)
                {
                    throw new Exception("Master channel can not be removed.");
                }
                if (mHashedMixerChannels.Contains(channel))
                {
                    mHashedMixerChannels.Remove(channel);
                    mMixerChannels.Remove(channel);
                    mAllMixerChannels.Remove(channel);
                    SoundEngineContext.SoundEngine.mAllDsp.Remove(channel);
                    channel.ClearEffects();
                    SoundEngineContext.SoundEngine.mAllParameterizedAudioInstances.ReleaseIdentity(channel);

                    // Walking from the last index keeps the remaining indices valid if each
                    // RemoveOuputFrom call shrinks OutgoingMixerChannels.
                    for (int i = channel.OutgoingMixerChannels.Count - 1; i > -1; i--)
                    {
                        channel.RemoveOuputFrom(channel.OutgoingMixerChannels[i]);
                    }

                    if (OnRemovedMixerChannel != null)
                    {
                        OnRemovedMixerChannel(channel);
                    }
                }
                else
                {
                    throw new Exception(channel.Name + " did not exist in the mixer board.");
                }
            }
        }

        /// <summary>
        /// Returns the first user channel, or the master when no user channel exists; for example,
        /// with channels A and B it returns A.
        /// </summary>
        public MixerChannel GetDefault()
        {
            if (MixerChannels.Count == 0)
            {
                return MasterMixerChannel;
            }
            else
            {
                return MixerChannels[0];
            }
        }
        /// <summary>
        /// Buffer size, sample rate and channel-count changes apply to the master and then to each
        /// user channel, without taking the sound lock.
        /// </summary>
        public void ChangeBufferSize(int bufferSize)
        {
            MasterMixerChannel.ChangeBufferSize(bufferSize);
            for (int i = 0; i < mMixerChannels.Count; i++)
            {
                mMixerChannels[i].ChangeBufferSize(bufferSize);
            }
        }
        public void ChangeSampleRate(double sampleRate)
        {
            MasterMixerChannel.ChangeSampleRate(sampleRate);
            for (int i = 0; i < mMixerChannels.Count; i++)
            {
                mMixerChannels[i].ChangeSampleRate(sampleRate);
            }
        }
        public void ChangeInputChannels(int channels)
        {
            MasterMixerChannel.ChangeInputChannels(channels);
            for (int i = 0; i < mMixerChannels.Count; i++)
            {
                mMixerChannels[i].ChangeInputChannels(channels);
            }
        }
        public void ChangeOutputChannels(int channels)
        {
            MasterMixerChannel.ChangeOutputChannels(channels);
            for (int i = 0; i < mMixerChannels.Count; i++)
            {
                mMixerChannels[i].ChangeOutputChannels(channels);
            }
        }

        /// <summary>
        /// Only the single in-place buffer overload is supported; this one always throws.
        /// </summary>
        public void Process(BaseAudioBuffer input, BaseAudioBuffer output)
        {
            throw new NotSupportedException("Process method with input and output buffer not supported for mixer board.");
        }
        /// <summary>
        /// Synthesizers must finish before the master pulls the mix. Flags are reset only after
        /// recording so that the next buffer is computed again rather than reused.
        /// </summary>
        public void Process(BaseAudioBuffer buffer)
        {
            //process synthesizers
            ProcessSynthesizersMultithread();

            //gather all buffers to the master host
            MasterMixerChannel.Process(buffer);

            //export
            if (mRecordedAudio != null)
            {
                // Reads buffer channels 0 and 1, so the buffer needs at least two channels.
                // Writing at the current Length appends one buffer length of samples each call.
                mRecordedAudio.Record(buffer.Channels[0], buffer.Channels[1], (int)RecordedFinalAudio.Length, 0, buffer.Channels[0].Samples.Length);
            }

            //clear processed state for next buffer processing
            MasterMixerChannel.ResetProcessed();

            //reset the processed state of all the mixer channel
            for (int i = 0; i < MixerChannels.Count; i++)
            {
                MixerChannels[i].ResetProcessed();
            }
        }
        /// <summary>
        /// Rejects a buffer size of zero or less before queuing. The wait blocks until every queued
        /// synthesizer is done, and clearing the list keeps the next call from queuing them twice.
        /// </summary>
        private void ProcessSynthesizersMultithread()
        {
            if (SoundEngineContext.BufferSize <= 0)
            {
                throw new Exception("Invalid buffer size " + SoundEngineContext.BufferSize);
            }
            mTempSynthesizers.AddRange(SoundEngineContext.UsedSynthesizers);
            ThreadedProcessor.QueueToProcess(mTempSynthesizers);
            ThreadedProcessor.WaitUntilDone();
            mTempSynthesizers.Clear();
        }

        /// <summary>
        /// Find a mixerchannel from its id.
        /// id can be accessed with the identity property of the class.
        /// </summary>
        public MixerChannel FindMixerChannel(int id)
        {
            // An unknown id gives null, and casting null returns null. An id that belongs to
            // another kind of instance throws with FindMixerChannelWrongType.
            ParameterizedAudioInstance mixerChannel = SoundEngineContext.SoundEngine.mAllParameterizedAudioInstances.Find(id);

            if (mixerChannel != null && !(mixerChannel is MixerChannel))
            {
                throw new SoundEngine3InternalException("Id " + id + " has not a MixerChanel, it was a " + mixerChannel.GetType().Name, SoundEngine3ErrorCode.FindMixerChannelWrongType);
            }

            return (MixerChannel)mixerChannel;
        }
        /// <summary>
        /// Set the identity for the mixer channel.
        /// Can be used for deserialization.
        /// </summary>
        /// <param name="mixerChannel">Mixer channel for which we can change identity.</param>
        /// <param name="id">Id we want to associate.</param>
        public void ConfigId(MixerChannel mixerChannel, int id)
        {
            // Binds a known id to the channel in the engine's identity table instead of letting a
            // new one be assigned.
            SoundEngineContext.SoundEngine.mAllParameterizedAudioInstances.AddExistedIndentity(id, mixerChannel);
        }
        /// <summary>
        /// The master is 0 and user channels count from 1. A channel not in mMixerChannels gives
        /// IndexOf -1, plus 1, which is 0.
        /// </summary>
        public int GetMixerChannelIndex(MixerChannel mixerChannel)
        {
            if (mixerChannel == MasterMixerChannel)
            {
                return 0;
            }
            return mMixerChannels.IndexOf(mixerChannel) + 1;
        }

        /// <summary>
        /// Disposes only the synthesizer worker; channels stay registered.
        /// </summary>
        public void Dispose()
        {
            ThreadedProcessor.Dispose();
        }
    }
}
