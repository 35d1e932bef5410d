/*
 * Mixer board page that shows each mixer channel as a MixerChannelPanel, laid side by side inside
 * a scroll panel that fills the main panel. The host calls the IMixerboardInterface methods as
 * channels are created, removed, updated or highlighted, and the page keeps mAllChannels in step
 * with the scroll panel's children. Panel bounds are recomputed from the render height on first
 * sizing, on scale changes and after removals. Effect changes on a channel are deferred through
 * the controller's InvokeNowOrLater and forwarded to the mixer channel edit window when it shows
 * that channel.
 */
using SharpDepend;
using SharpDepend.Datatypes;

using SoundEngine3.AudioContent;
using SoundEngine3.DspPlugins;
using SoundEngine3.DspPlugins.Meta;
using System.Collections.Generic;
using ValraVo.ApplicationInterface;
using ValraVo.Graphics.Components;
using ValraVo.Graphics.GUI;
using ValraVo.Misc;
using ValraVo.WindowsManager;
using ValraVo.WindowsManager.Windows;

namespace ValraVo.PageControls
{
    public class MixerboardRoom : FullGraphicsDevicePageControl, IMixerboardInterface
    {
        IMixerboardInterface mMixerboardInterface;
        /// <summary>
        /// Holds one panel per mixer channel instance. Its enumeration order sets the left-to-right
        /// placement when SetChannelsBounds lays out all panels again.
        /// </summary>
        Dictionary<MixerChannel, MixerChannelPanel> mAllChannels;
        private ScrollPanel mScroll;

        public IGraphicsDisplay CurrentGraphicsHost
        {
            get
            {
                // Name and host come from the interface that OnInitialize stores, so these getters
                // need Initialize to have run first.
                return mMixerboardInterface.CurrentGraphicsHost;
            }
        }

        public string Name
        {
            get
            {
                return mMixerboardInterface.Name;
            }
        }

        public string Image
        {
            get
            {
                return null;
            }
        }

        public MixerboardRoom()
        {
            mAllChannels = new Dictionary<MixerChannel, MixerChannelPanel>();
        }


        public override IGraphicsHostInterface OnInitialize(IValraVoApplication application)
        {
            mMixerboardInterface = application.Core.ZSController.HostApplication.MixerboardInterface;
            return mMixerboardInterface;
        }

        public override void OnGuiInitialize(BasicGuiManager gui)
        {
            mScroll = new ScrollPanel(gui, true);
            mScroll.setLockedHeight(true);
            mScroll.setBackgroundColor(Color.Black);
            mScroll.DimensionInProcent = true;
            mScroll.Width = 100;
            mScroll.Height = 100;
            gui.MainPanel.AddComponent(mScroll);

            // A scale change re-runs the same layout used for the first render size.
            gui.MainPanel.Events.OnScaleChanged += Events_OnScaleChanged;
        }

        private void Events_OnScaleChanged()
        {
            OnGuiRenderSizeInitialized();
        }

        public void OnClearAllMixerChannelHighlights()
        {
            foreach (var item in mAllChannels)
            {
                item.Value.Highlight = false;
            }
        }

        public override void OnGuiRenderSizeInitialized()
        {
            SetChannelsBounds();
        }

        private void SetChannelsBounds()
        {
            // Walks the channels with a running index so they pack left to right without gaps.
            int i = 0;
            foreach (var item in mAllChannels)
            {
                i = SetChannelBound(i, item.Value);
            }
        }

        private int SetChannelBound(int i, MixerChannelPanel channel)
        {
            channel.Width = 0;
            // Each panel is as tall as the render height and half as wide, and is placed at its
            // index times its width. With RenderHeight 600, the panel at index 2 is 300 by 600 at
            // X 600. The next index is returned.
            channel.Width = GuiManager.Display.GraphicsDevice.RenderHeight * 0.5f;
            channel.Height = GuiManager.Display.GraphicsDevice.RenderHeight;
            channel.X = channel.Width * i++;
            return i;
        }

        public void OnEffectAdded(MixerChannel mixerChannel, BaseDspPluginInstance effect)
        {
            Application.Core.ZSController.InvokeNowOrLater(() =>
            {
                IWindowBase window;
                // Runs on the controller's schedule. The edit window is told about the effect only
                // when it shows this same channel instance.
                var mixerChannelEditWindow = Application.Core.Windows.GetWindow<IWindowMixerChannelEditWindow>(out window);
                if (mixerChannelEditWindow.MixerChannel == mixerChannel)
                    mixerChannelEditWindow.OnEffectAdded(effect);
            });
        }

        public void OnEffectIndexChanged(MixerChannel mixerChannel, BaseDspPluginInstance effect, int index)
        {
            Application.Core.ZSController.InvokeNowOrLater(() =>
            {
                IWindowBase window;
                var mixerChannelEditWindow = Application.Core.Windows.GetWindow<IWindowMixerChannelEditWindow>(out window);
                // Forwards only when the edit window is open and shows this channel.
                if (window.IsOpen)
                    if (mixerChannelEditWindow.MixerChannel == mixerChannel)
                        mixerChannelEditWindow.OnEffectIndexChanged(effect);
            });
        }

        public void OnEffectRemoved(MixerChannel mixerChannel, BaseDspPluginInstance effect)
        {
            Application.Core.ZSController.InvokeNowOrLater(() =>
            {
                IWindowBase window;
                var mixerChannelEditWindow = Application.Core.Windows.GetWindow<IWindowMixerChannelEditWindow>(out window);

                if (window.IsOpen)
                    if (mixerChannelEditWindow.MixerChannel == mixerChannel)
                        mixerChannelEditWindow.OnEffectRemoved(effect);
            });
        }

        public void OnMixerChannelHighlight(MixerChannel mixerChannel, bool hightlight)
        {
            // Indexes the dictionary directly, so an unknown channel throws KeyNotFoundException.
            mAllChannels[mixerChannel].Highlight = hightlight;
        }

        public void OnMixerChannelPropertyChanged(MixerChannel mixerChannel, ParameterProperties parameter)
        {

        }

        public void OnMixerChannelSelected(MixerChannel mixerChannel, bool selected)
        {
        }

        public void OnCreatedMixerChannel(MixerChannel mixerChannel)
        {
            var channel = new MixerChannelPanel(Application, mScroll, mixerChannel);
            // Absolute sizing is used because SetChannelBound takes its sizes from the device's
            // render height, not from percentages.
            channel.DimensionInProcent = false;
            // Add throws ArgumentException for a channel that was already added, before the panel
            // reaches the scroll panel.
            mAllChannels.Add(mixerChannel, channel);

            mScroll.AddComponent(channel);
            // The new panel goes after all existing ones: with three channels already present, it
            // takes index 3.
            SetChannelBound(mAllChannels.Count - 1, channel);
        }

        public void OnRemovedMixerChannel(MixerChannel mixerChannel)
        {
            // Removing a channel lays out the remaining panels again so the gap closes. A channel
            // that was never added throws PrireNexHostException instead.
            if (mAllChannels.ContainsKey(mixerChannel))
            {
                var component = mAllChannels[mixerChannel];
                mScroll.RemoveComponent(component);

                mAllChannels.Remove(mixerChannel);
                SetChannelsBounds();
            }
            else
            {
                throw new PrireNexHostException("Mixer channel instance do not contains in the mixer board.");
            }
        }


        public void OnMixerChannelUpdated(MixerChannel mixerChannel)
        {
            mAllChannels[mixerChannel].UpdateMixerChannel();
        }

        public void OnFocus()
        {
        }

        public void OnUnfocus()
        {
        }
    }

}
