/*
 * Selects a biquad filter response, or Disabled for none.
 */
namespace SoundEngine3.AudioProcessing.Filters
{
    public enum BiquadType
    {
        Disabled,
        Lowpass,
        Highpass,
        Bandpass,
        Notch,
        Peak,
        Lowshelf,
        Highshelf
    }
}
