/*
 * MIDI callbacks: a port event raised by a device set, and a note event with status and delta
 * frame.
 */
namespace SoundEngine3.MIDI
{
    public delegate void MidiDevice<TMidiPort>(BaseMidiDevices sender, TMidiPort midiPort) where TMidiPort : MidiPort;
    public delegate void MidiNoteEvent(byte note, byte velocity, Meta.MidiStatus status, double deltaFrame);
}
