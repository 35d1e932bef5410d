using System;
using System.Windows.Controls;
using System.Windows.Input;
using SoundEngine3.AudioContent;
using SoundEngine3.AudioProcessing;
using ValraVo;
using ValraVo.WindowsManager;
using ValraVo.WindowsManager.Windows;

namespace OblaTo.Windows
{
    /// <summary>
    /// Lists the engine's audio inputs for a mixer channel (the desktop twin of the mobile
    /// ZAudioInput). A double click or Enter hands the input to the callback and closes the window.
    /// </summary>
    public class ZAudioInput : UserControl, IAudioInputsWindow
    {
        private IValraVoApplication mApplication;
        private IWindowBase mWindow;
        private Action<AudioInput> mInputChoosen;
        private MixerChannel mCurrentMixerChannel;
        private readonly ListBox mAudioInputs;

        public ZAudioInput()
        {
            mAudioInputs = new ListBox { DisplayMemberPath = "Name", MinWidth = 240, MinHeight = 160 };
            mAudioInputs.MouseDoubleClick += (sender, e) => UseInput();
            mAudioInputs.KeyDown += (sender, e) =>
            {
                if (e.Key == Key.Enter)
                    UseInput();
            };
            Content = mAudioInputs;
        }

        public string Title
        {
            get { return "Audio inputs"; }
        }

        public void Initialize(IValraVoApplication application, IWindowBase window)
        {
            mApplication = application;
            mWindow = window;
            mWindow.OnClosing += () => mCurrentMixerChannel = null;
        }

        public void SetChooseInputCallback(Action<AudioInput> onInputChoosen)
        {
            mInputChoosen = onInputChoosen;
        }

        /// <summary>
        /// The parameter is the mixer channel; the input it is connected to is preselected.
        /// </summary>
        public void OnShown(object parameter)
        {
            mCurrentMixerChannel = (MixerChannel)parameter;
            mAudioInputs.Items.Clear();
            lock (SoundEngine3.SoundEngine.SoundLocker)
            {
                foreach (AudioInput input in mApplication.Core.SoundEngine.AudioManager.AudioInputs)
                {
                    mAudioInputs.Items.Add(input);
                    if (mCurrentMixerChannel.AudioInputConnect == input)
                        mAudioInputs.SelectedItem = input;
                }
            }
        }

        /// <summary>
        /// Without a selection or a callback the window stays open.
        /// </summary>
        private void UseInput()
        {
            AudioInput input = mAudioInputs.SelectedItem as AudioInput;
            if (input != null && mInputChoosen != null)
            {
                mInputChoosen(input);
                mWindow.Close();
            }
        }
    }
}
