/*
 * Sequencer transport states: playing, paused, stopped, or streaming a loop.
 */
namespace SoundEngine3
{
    public enum SequencerState
    {
        Playing,
        Paused,
        Stop,
        LoopStreaming,
    }
}
