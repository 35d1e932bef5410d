/*
 * Mirrors a mixer channel's chain of DSP plugin instances in a list control, updated through add,
 * remove and reorder notifications that keep the list's order and selection in step.
 * Double-clicking an entry opens that plugin's window through the host, which can be assigned only
 * once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ValraVo;
using SoundEngine3.DspPlugins;
using Microsoft.Win32;

namespace OblaTo.Controls.Sub
{
    /// <summary>
    /// Interaction logic for MixerChannelExtender.xaml
    /// </summary>
    public partial class MixerChannelExtender : UserControl
    {
        /// <summary>
        /// Stays null until PrireNexHost is assigned; the double-click handler reads it without
        /// checking.
        /// </summary>
        private IValraVoApplication mApplication;

        /// <summary>
        /// Forwards to ButtonContainer's IsEnabled rather than this control's own, so only what
        /// sits inside that container is switched on or off.
        /// </summary>
        public bool Enabled
        {
            get
            {
                return this.ButtonContainer.IsEnabled;
            }
            set
            {
                this.ButtonContainer.IsEnabled = value;
            }
        }

        internal IValraVoApplication PrireNexHost
        {
            get
            {
                return this.mApplication;
            }
            set
            {
                // Only a non-null stored value blocks reassignment, so assigning null first leaves
                // the property settable again.
                if (this.mApplication != null)
                {
                    throw new ValraVo.PrireNexHostException("PrireNexHost can only be set once.");
                }
                this.mApplication = value;
            }
        }

        public MixerChannelExtender()
        {
            this.InitializeComponent();
        }

        private void RefreshProperties()
        {
        }

        private void ButtonAddEffect_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Appends at the end with no duplicate check, so notifying the same instance twice lists
        /// it twice.
        /// </summary>
        internal void OnAddedEffect(BaseDspPluginInstance effect)
        {
            this.EffectsList.Items.Add(effect);
        }

        internal void OnRemovedEffect(BaseDspPluginInstance effect)
        {
            // An effect that is not listed throws rather than being ignored, so the notifications
            // must match the list's contents.
            if (!this.EffectsList.Items.Contains(effect))
            {
                throw new PrireNexHostException("Effect was not listed in effect list for channel.");
            }
            this.EffectsList.Items.Remove(effect);
        }

        internal void OnEffectIndexChanged(BaseDspPluginInstance effect, int newIndex)
        {
            if (!this.EffectsList.Items.Contains(effect))
            {
                throw new PrireNexHostException("Effect was not listed in effect list for channel.");
            }
            // Read before removing, because removing the item drops its selection.
            bool selected = this.EffectsList.SelectedItem == effect;
            this.OnRemovedEffect(effect);
            // Count is taken after the removal: with three effects, moving one to index 2 leaves a
            // count of 2, so it takes the append branch and still lands at index 2; negative or
            // larger indexes also append.
            if (newIndex >= 0 && newIndex < this.EffectsList.Items.Count)
            {
                this.EffectsList.Items.Insert(newIndex, effect);
            }
            else
            {
                this.OnAddedEffect(effect);
            }
            if (selected)
            {
                this.EffectsList.SelectedIndex = newIndex;
            }
        }

        private void ButtonRemoveEffect_Click(object sender, RoutedEventArgs e)
        {
            if (this.EffectsList.SelectedItem != null)
            {
                var sel = (BaseDspPluginInstance)this.EffectsList.SelectedItem;
            }
        }

        private void EffectsList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Opening the window goes through PrireNexHost, so it must be set before the
            // first double-click.
            if (this.EffectsList.SelectedItem != null)
            {
                // The cast holds because items only enter the list through OnAddedEffect as plugin
                // instances.
                var sel = (BaseDspPluginInstance)this.EffectsList.SelectedItem;
                this.PrireNexHost.Core.ZSController.ShowDspWindow(sel);
            }
        }

        private void ButtonUp_Click(object sender, RoutedEventArgs e)
        {
            if (this.EffectsList.SelectedItem != null)
            {
                var sel = (BaseDspPluginInstance)this.EffectsList.SelectedItem;
            }
        }

        private void ButtonDown_Click(object sender, RoutedEventArgs e)
        {
            if (this.EffectsList.SelectedItem != null)
            {
                var sel = (BaseDspPluginInstance)this.EffectsList.SelectedItem;
            }
        }
    }
}
