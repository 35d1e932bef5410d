/*
 * Merges two sources into one OnAudioFileChanged event with a sample range. The first is chunks
 * recorded into an encodable audio file, which report their own range. The second is parameter
 * changes on a DSP plugin flagged as changing sample length, which report the whole file.
 */
using System;
using SoundEngine3.DspPlugins;
using SoundEngine3.DspPlugins.Meta;

namespace SoundEngine3.AudioFile
{
    public class AudioNotifier
    {
        private AudioBase mAudioFile;

        public AudioBase AudioFile
        {
            get { return mAudioFile; }
            set
            {
                // The old file is unsubscribed before the swap so that only the current file
                // raises events; a file whose format cannot encode is never subscribed.
                if (mAudioFile != null && mAudioFile.Description.SupportEncode)
                    mAudioFile.OnRecordedChunk -= mAudioFile_OnRecordedChunk;

                mAudioFile = value;

                if (mAudioFile != null && mAudioFile.Description.SupportEncode)
                    mAudioFile.OnRecordedChunk += mAudioFile_OnRecordedChunk;
            }
        }

        private void mAudioFile_OnRecordedChunk(int sampleStart, int sampleLength)
        {
            RaiseAudioFileChanged(sampleStart, sampleLength);
        }

        public event Action<int, int> OnAudioFileChanged;

        public AudioNotifier(AudioBase audioFile, BaseDspPluginInstance dsp)
        {
            this.AudioFile = audioFile;
            dsp.OnParameterChanged += dsp_OnParameterChanged;
        }

        private void dsp_OnParameterChanged(ParameterProperties obj)
        {
            // Reports the range 0 to Length when the parameter's flags include SampleLength.
            if (mAudioFile != null && (obj.Flags & ParameterPropertiesFlags.SampleLength) == ParameterPropertiesFlags.SampleLength)
                RaiseAudioFileChanged(0, (int)mAudioFile.Length);
        }

        public void RaiseAudioFileChanged(int sampleStart, int sampleLength)
        {
            if (OnAudioFileChanged != null)
                OnAudioFileChanged.Invoke(sampleStart, sampleLength);
        }
    }
}
