using System.Collections.Generic;
using SharpDepend.Datatypes;
using SoundEngine3.MIDI.Meta;

namespace ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine
{
    /// <summary>
    /// Gives each pressed note a voice: the lowest voice that holds no note. Its release goes to
    /// the same voice; other messages go to every voice that holds a note (voice 0 when none
    /// does). Voices are kept from buffer to buffer.
    /// </summary>
    public class MidiMessageHandler
    {
        public struct VoiceMessage
        {
            public int Voice;
            public MidiMessage Message;
        }

        /// <summary>
        /// The key each voice holds, -1 for a free voice.
        /// </summary>
        List<int> mVoiceKeys = new List<int>();
        Dictionary<int, List<VoiceMessage>> mGrouped = new Dictionary<int, List<VoiceMessage>>();

        /// <summary>
        /// The messages of the buffer by voice. The dictionary is reused by the next call.
        /// </summary>
        public Dictionary<int, List<VoiceMessage>> ProcessMidi(FastStructList<MidiMessage> messages)
        {
            mGrouped.Clear();
            for (int i = 0; i < messages.Count; i++)
            {
                MidiMessage message = messages[i];
                int key = message.MidiData.Parameter1;
                if (message.MidiData.Status == MidiStatus.NoteOn)
                {
                    int voice = mVoiceKeys.IndexOf(-1);
                    if (voice < 0)
                    {
                        voice = mVoiceKeys.Count;
                        mVoiceKeys.Add(-1);
                    }
                    mVoiceKeys[voice] = key;
                    Add(voice, message);
                }
                else if (message.MidiData.Status == MidiStatus.NoteOff)
                {
                    int voice = mVoiceKeys.IndexOf(key);
                    if (voice >= 0)
                    {
                        mVoiceKeys[voice] = -1;
                        Add(voice, message);
                    }
                }
                else
                {
                    bool any = false;
                    for (int voice = 0; voice < mVoiceKeys.Count; voice++)
                    {
                        if (mVoiceKeys[voice] != -1)
                        {
                            Add(voice, message);
                            any = true;
                        }
                    }
                    if (!any)
                        Add(0, message);
                }
            }
            return mGrouped;
        }

        void Add(int voice, MidiMessage message)
        {
            List<VoiceMessage> list;
            if (!mGrouped.TryGetValue(voice, out list))
            {
                list = new List<VoiceMessage>();
                mGrouped.Add(voice, list);
            }
            list.Add(new VoiceMessage { Voice = voice, Message = message });
        }
    }
}
