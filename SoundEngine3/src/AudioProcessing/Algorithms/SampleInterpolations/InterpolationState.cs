/*
 * Marks whether a sample interpolation step begins, continues or ends a run.
 */
namespace SoundEngine3.AudioProcessing.Algorithms.SampleInterpolations
{
    public enum InterpolationState : byte
    {
        Begin,
        Continue,
        End
    }
}
