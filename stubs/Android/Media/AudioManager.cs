// Stand-in for Android.Media.AudioManager (Mono.Android): the output's native sample rate and
// block size.
namespace Android.Media
{
    public class AudioManager : Java.Lang.Object
    {
        public const string PropertyOutputSampleRate = "android.media.property.OUTPUT_SAMPLE_RATE";
        public const string PropertyOutputFramesPerBuffer = "android.media.property.OUTPUT_FRAMES_PER_BUFFER";

        public string GetProperty(string key)
        {
            switch (key)
            {
                // Fixed here; Android reports the device's own rate and size.
                case PropertyOutputSampleRate: return "44100";
                case PropertyOutputFramesPerBuffer: return "256";
                default: return null;
            }
        }
    }
}
