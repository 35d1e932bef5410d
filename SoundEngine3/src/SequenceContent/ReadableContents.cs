/*
 * Registers a handler for the sequencer's buffer-begin event on construction. It exposes a
 * settable reference count and an index-based query that takes a Vector4 output array.
 */
using SharpDepend.Datatypes;
using SoundEngine3.AudioProcessing;

namespace SoundEngine3.SequenceContent
{
    public class ReadableContents
    {
        public ReadableContents(SoundEngine soundEngine)
        {
            soundEngine.Sequencer.OnBufferBegin += this.Sequencer_OnBufferBegin;
        }

        private void Sequencer_OnBufferBegin()
        {
        }
        public int References { get; set; }

        public void GetReferences(int index, Vector4[] out_references)
        {
        }
    }
}
