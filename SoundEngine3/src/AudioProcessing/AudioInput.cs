/*
 * Represents a recording source on an audio driver, and starts or stops recording on that driver
 * as mixer channels connect and disconnect. Each input keeps its driver, an input id used to look
 * up its Channel, and a list of connected mixer channels. The first connection calls
 * StartRecording, and removing the last one calls StopRecording. IsAvailable also reads a second
 * driver reference, set once through SetAudioDriver. NoneAudioInput and NotAvailableAudioInput are
 * built with no driver, so they never report available and never start recording.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SoundEngine3.DspPlugins.Meta;

namespace SoundEngine3.AudioProcessing {
    public sealed class NoneAudioInput : AudioInput {

        public NoneAudioInput()
            : base(null, null, "None") {
                // Set here because the base constructor copies a name only from a non-null
                // channel.
                Name = "None";
        }

        /// <summary>
        /// Shows just the name, without the " (Not available)" suffix the base would add because
        /// this input has no driver.
        /// </summary>
        public override string ToString() {
            return Name;
        }
    }

    public sealed class NotAvailableAudioInput : AudioInput {

        public NotAvailableAudioInput(string name)
            : base(null, null, "NotAvailable") {
        }
    }

    public class AudioInput {
        SoundEngine3.Debug.InstanceCounter ICOUNTER;
        /// <summary>
        /// Set once through SetAudioDriver. IsAvailable reaches the audio manager through it, so it
        /// must be set before IsAvailable is read on an input that has a driver.
        /// </summary>
        AudioIO.BaseAudioDriver mBaseAudioDriver;

        public AudioIO.BaseAudioDriver AudioDriver {
            get { return mAudioDriver; }
        }

        public Channel InputChannel {
            // Looked up on every read, so it follows the driver's current channels. It needs a
            // non-null driver.
            get { return mAudioDriver.FindAudioInputChannel(mAudioInputId); }
        }

        public string Name { get; protected set; }

        public bool IsAvailable {
            get {
                if (mAudioDriver == null) {
                    return false;
                }
                // Example: a channel that still exists, on a driver that no longer owns the
                // current device, gives false.
                return mAudioDriver.FindAudioInputChannel(mAudioInputId) != null && AudioDriver == mBaseAudioDriver.AudioManager.CurrentDevice.PluginOwner;
            }
        }

        AudioIO.BaseAudioDriver mAudioDriver;
        string mAudioInputId;
        /// <summary>
        /// Mixer channels fed by this input. Recording starts when the count goes from 0 to 1 and
        /// stops when it goes from 1 to 0.
        /// </summary>
        List<AudioContent.MixerChannel> mConnectedMixerChannel = new List<AudioContent.MixerChannel>();

        /// <summary>
        /// The channel supplies only the Name. Later lookups go through audioInputId.
        /// </summary>
        public AudioInput(AudioIO.BaseAudioDriver audioDriver, Channel audioInputChannel, string audioInputId) {
            ICOUNTER = new SoundEngine3.Debug.InstanceCounter(this);
            mAudioDriver = audioDriver;
            mAudioInputId = audioInputId;

            // Inputchannel may be null

            if (audioInputChannel != null) {
                Name = audioInputChannel.Name;
            }
        }

        public override string ToString() {
            if (IsAvailable) {
                return this.Name;
            } else {
                return this.Name + " (Not available)";
            }
        }

        /// <summary>
        /// Allowed once. A second call throws, even with the same driver.
        /// </summary>
        internal void SetAudioDriver(AudioIO.BaseAudioDriver baseAudioDriver) {
            if (mBaseAudioDriver != null) {
                throw new Exception("BaseAudioDriver already set in AudioInput");
            }
            mBaseAudioDriver = baseAudioDriver;
        }

        internal void AddConnectedMixerChannel(AudioContent.MixerChannel mixerChannel) {
            if (mixerChannel == null) {
                throw new ArgumentNullException("mixerChannel");
            }

            // Duplicates throw, so the count is exactly the number of distinct connections.
            if (mConnectedMixerChannel.Contains(mixerChannel)) {
                throw new SoundEngine3InternalException("Mixer channel already exist.");
            }

            mConnectedMixerChannel.Add(mixerChannel);

            // if first connected mixer channel, enable recording

            if (mConnectedMixerChannel.Count == 1) {
                // Only the first connection starts recording. Later ones share it.
                if ((this is NoneAudioInput) == false) {
                    if (mAudioDriver != null) {
                        mAudioDriver.StartRecording(this);
                    }
                }
            }
        }

        internal void RemoveConnectedMixerChannel(AudioContent.MixerChannel mixerChannel) {
            if (mixerChannel == null) {
                throw new ArgumentNullException("mixerChannel");
            }

            // Removing a channel that isn't connected throws, so each add must be paired with
            // exactly one remove.
            if (mConnectedMixerChannel.Contains(mixerChannel) == false) {
                throw new SoundEngine3InternalException("Mixer channel do not exist. Can not remove from AudioInput.");
            }

            mConnectedMixerChannel.Remove(mixerChannel);

            // If last connected mixer channel, disable recording

            if (mConnectedMixerChannel.Count == 0) {
                if ((this is NoneAudioInput) == false) {
                    if (mAudioDriver != null) {
                        mAudioDriver.StopRecording(this);
                    }
                }
            }
        }
    }
}
