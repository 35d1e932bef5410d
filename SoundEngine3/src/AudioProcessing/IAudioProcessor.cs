/*
 * Audio processor contract: it is told of buffer size, sample rate and channel changes, and
 * processes an input and output buffer pair or a single buffer.
 */
namespace SoundEngine3.AudioProcessing
{
    public interface IAudioProcessor
    {
        void ChangeBufferSize(int bufferSize);
        void ChangeSampleRate(double sampleRate);
        void ChangeInputChannels(int channels);
        void ChangeOutputChannels(int channels);
        void Process(BaseAudioBuffer input, BaseAudioBuffer output);
        void Process(BaseAudioBuffer buffer);
    }
}
