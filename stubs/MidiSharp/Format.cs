// Stand-in for MidiSharp.Format (MidiSharp is served by no registry): the MIDI file types.
namespace MidiSharp
{
    /// <summary>
    /// The file type of the header chunk: one track, several tracks played together, or several
    /// independent sequences.
    /// </summary>
    public enum Format
    {
        Type0 = 0,
        Type1 = 1,
        Type2 = 2,
    }
}
