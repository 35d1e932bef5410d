/*
 * Abstract base for video plugins. Subclasses handle incoming MIDI messages and implement
 * processing either from an input buffer into an output buffer or in place on a single buffer.
 */
using System.Collections.Generic;
using SoundEngine3.AudioProcessing;
using SoundEngine3.AudioContent;
using SoundEngine3.MIDI.Meta;
using SoundEngine3.VideoProcessing;

namespace SoundEngine3.DspPlugins
{
    public abstract class BaseVideoPluginInstance : ParameterizedAudioInstance, IVideoProcessor
    {
        public BaseVideoPluginInstance(SoundEngineContext soundEngine) : base(soundEngine)
        {
        }


        protected abstract override void OnProcessEvents(List<MidiMessage> midiMessages);

        public abstract void Process(VideoBuffer input, VideoBuffer output);

        public abstract void Process(VideoBuffer buffer);

        public abstract void Dispose();
    }
}
