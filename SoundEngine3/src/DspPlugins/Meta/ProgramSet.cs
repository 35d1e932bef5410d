/*
 * Selects the program at an index on a native object.
 */
namespace SoundEngine3.DspPlugins.Meta
{
    public delegate void ProgramSet<TNativeProgram>(TNativeProgram native, int index);
}
