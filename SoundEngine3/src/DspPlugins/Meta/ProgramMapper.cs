/*
 * Program that holds a native program handle; using it passes that handle and its Index to the
 * callback given at construction.
 */
namespace SoundEngine3.DspPlugins.Meta
{
    public sealed class ProgramMapper<TNativeProgram> : Program
    {
        TNativeProgram mNative;
        ProgramSet<TNativeProgram> mOnProgramSet;

        public ProgramMapper(TNativeProgram native, string name, int index, ProgramSet<TNativeProgram> onProgramSet) { Name = name; Index = index; mNative = native; mOnProgramSet = onProgramSet; }

        public override void UseProgram() { mOnProgramSet(mNative, Index); }
    }
}
