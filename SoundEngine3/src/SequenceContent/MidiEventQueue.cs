using SoundEngine3.AudioContent;
using SoundEngine3.DataTypes;
using SoundEngine3.MIDI.Meta;
using System;
using System.Collections.Generic;

namespace SoundEngine3.SequenceContent
{
    /// <summary>
    /// Holds pending messages whose DeltaFrame counts from the start of the next buffer, and hands
    /// them out grouped by target track.
    /// </summary>
    class MidiEventQueue
    {
        List<MidiMessage> mQueueMessages;
        Dictionary<ParameterizedAudioInstance, List<MidiMessage>> mReturnLists;
        /// <summary>
        /// The returned dictionary and its pooled lists are reused and cleared on the next call, so
        /// callers must finish with them before calling again.
        /// </summary>
        Pool<List<MidiMessage>> m_midiEventLists = new Pool<List<MidiMessage>>();

        public MidiEventQueue()
        {
            mQueueMessages = new List<MidiMessage>();
            mReturnLists = new Dictionary<ParameterizedAudioInstance, List<MidiMessage>>();
        }


        internal void AddEvents(ref MidiMessage midiMessage)
        {
            mQueueMessages.Add(midiMessage);
        }

        /// <summary>
        /// Returns only the messages that fall inside this buffer. Later ones stay queued, shifted
        /// back by sampleLength.
        /// </summary>
        internal Dictionary<ParameterizedAudioInstance, List<MidiMessage>> GetMidiEvents(double sampleLength)
        {
            // Now, fix the returnlists
            if (mReturnLists.Count > 0)
                this.ClearReturnLists();

            // No real performance penalty this way
            for (int i = mQueueMessages.Count - 1; i >= 0; i--)
            {
                // Get the message from the queue
                MidiMessage msg = mQueueMessages[i];

                // Should it be played?
                if (msg.DeltaFrame < sampleLength)
                {

                    // Crate a container if it does not exist
                    if (!mReturnLists.ContainsKey(msg.SendToTrack))
                        mReturnLists.Add(msg.SendToTrack, this.m_midiEventLists.GetObject());

                    // Disabled tracks still receive note-offs, so notes already playing can end.
                    // Their other messages are dropped but still leave the queue.
                    if (msg.SendToTrack.Enable || msg.MidiData.Status == MIDI.Meta.MidiStatus.NoteOff)
                    {
                        // Always insert the message at the first so the order is decreasing by time.
                        mReturnLists[msg.SendToTrack].Insert(0, msg);
                    }

                    // Walking from the end keeps the indices of unvisited messages valid after
                    // RemoveAt.
                    mQueueMessages.RemoveAt(i);
                }
                else
                {
                    // decrease the timing of the message for the next processing
                    msg.DeltaFrame -= sampleLength;
                    // For example, DeltaFrame 700 with a 512-sample buffer leaves 188 for the next
                    // call.
                    if (msg.DeltaFrame < 0)
                    {
                        throw new Exception("Illegal value, message.DeltaFrame was " + msg.DeltaFrame);
                    }
                    mQueueMessages[i] = msg;
                }
            }

            // Each track's list is sorted by DeltaFrame. Messages at equal frames may be
            // reordered, because List.Sort is unstable.
            this.Sort(mReturnLists);

            return mReturnLists;
        }

        private void ClearReturnLists()
        {
            foreach (var kvp in mReturnLists)
            {
                kvp.Value.Clear();
                this.m_midiEventLists.ReleaseObject(kvp.Value);
            }
            mReturnLists.Clear();
        }

        private void Sort(Dictionary<ParameterizedAudioInstance, List<MidiMessage>> mReturnLists)
        {
            foreach (var kvp in mReturnLists)
            {
                kvp.Value.Sort();
            }
        }

        internal Dictionary<ParameterizedAudioInstance, List<MidiMessage>> GetAllMidiEvents()
        {
            // Now, fix the returnlists
            if (mReturnLists.Count > 0)
                this.ClearReturnLists();

            // No real performance penalty this way
            for (int i = mQueueMessages.Count - 1; i >= 0; i--)
            {
                // Get the message from the queue
                MidiMessage msg = mQueueMessages[i];
                // Flushes everything as if due at frame 0, ignoring timing, and empties the queue.
                // Unlike GetMidiEvents, disabled tracks receive all their messages here.
                msg.DeltaFrame = 0;

                // Crate a container if it does not exist
                if (!mReturnLists.ContainsKey(msg.SendToTrack))
                    mReturnLists.Add(msg.SendToTrack, this.m_midiEventLists.GetObject());

                // Always insert the message at the first so the order is decreasing by time.
                mReturnLists[msg.SendToTrack].Insert(0, msg);


            }
            mQueueMessages.Clear();

            this.Sort(mReturnLists);

            return mReturnLists;
        }
    }
}
