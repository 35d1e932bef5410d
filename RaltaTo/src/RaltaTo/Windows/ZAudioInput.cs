/*
 * Lists the sound engine's audio inputs so that one can be picked for a mixer channel. OnShown
 * stores the channel passed as the window parameter and rebuilds the list. When an item is tapped,
 * the selected input goes to the callback from SetChooseInputCallback and the window closes.
 * Closing clears the stored channel.
 */
namespace RaltaTo.Windows
{
    using global::ValraVo;
    using global::ValraVo.WindowsManager;
    using global::ValraVo.WindowsManager.Windows;
    using System;
    using Xamarin.Forms;
    using RaltaTo.Classes.Primitives;
    using SoundEngine3;
    using SoundEngine3.AudioContent;
    using SoundEngine3.AudioProcessing;
    using global::RaltaTo.Core.Utils;
    using Shared;
    class ZAudioInput : Grid, IAudioInputsWindow, IWindowContent
    {
        IValraVoApplication mApplication;
        IWindowBase mWindow;
        Action<AudioInput> mInputChoosen;
        MixerChannel mCurrentMixerChannel;
        internal SimpleListBox AudioInputs;
        
        public ZAudioInput()
        {
            InitializeComponents();
        }

        private void InitializeComponents()
        {
            AudioInputs = new SimpleListBox("Audio inputs");
            this.Children.Add(AudioInputs);
        }

        /// <summary>
        /// Nothing happens and the window stays open unless an item is selected and a callback has
        /// been set.
        /// </summary>
        private void UseInput()
        {
            var input = (AudioInput)AudioInputs.SelectedItem;

            if (input != null && mInputChoosen != null)
            {
                mInputChoosen(input);
                mWindow.Close();
            }
        }

        public string Title
        {
            get { return "AudioInputs"; }
        }

        public void Initialize(IValraVoApplication application, IWindowBase window)
        {
            mApplication = application;
            mWindow = window;
            mWindow.OnClosing += mWindow_OnClosing;
        }

        private void mWindow_OnClosing()
        {
            this.mCurrentMixerChannel = null;
        }

        public void SetChooseInputCallback(Action<AudioInput> onInputChoosen)
        {
            mInputChoosen = onInputChoosen;
        }
        /// <summary>
        /// The parameter is cast to MixerChannel, and the refresh reads its AudioInputConnect, so a
        /// channel is expected here.
        /// </summary>
        public void OnShown(object parameter)
        {
            this.mCurrentMixerChannel = (MixerChannel)parameter;
            RefreshAudioInputsList(mApplication);            
        }
        private void RefreshAudioInputsList(IValraVoApplication application)
        {
            // The list is cleared first, so showing the window again rebuilds it rather than
            // appending duplicates.
            AudioInputs.Clear();
            
            // SoundEngine.SoundLocker is held while the engine's input collection is enumerated.
            lock (SoundEngine.SoundLocker)
            {
                foreach (AudioInput input in mApplication.Core.SoundEngine.AudioManager.AudioInputs)
                {
                    AudioInputs.Add(input.Name, input,
                    (item) =>
                    {
                        UseInput();
                    });

                    // The comparison is by reference, so the input the channel is already
                    // connected to starts out selected.
                    if (mCurrentMixerChannel.AudioInputConnect == input)
                    {
                        AudioInputs.SelectedItem = input;
                    }
                }
            }            
        }    

    }
}
