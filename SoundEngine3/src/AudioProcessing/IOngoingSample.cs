/*
 * State of a playing sample: its start position, running flag, pitch and count of processed
 * samples.
 */
namespace SoundEngine3.AudioProcessing
{
    public interface IOngoingSample
    {
        double StartSample { get; set; }
        bool Running { get; set; }
        double Pitch { get; set; }
        double ProcessedSamples { get; set; }
    }
}
