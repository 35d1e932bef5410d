/*
 * Enumerated parameter: the text for an index, and the list of indices.
 */
namespace SoundEngine3.DspPlugins.Meta
{
    public interface IEnumParameter
    {
        string GetValue(int index);
        uint[] GetIndices();
    }
}
