/*
 * A mixer-channel row for one effect, holding three controls: a wide button named with the effect
 * that opens its DSP window, a pair of stacked arrow buttons that move the effect up or down, and
 * a red delete button. Initialize must run before any button is clicked, because every click
 * handler reads the application, channel and effect it stores. The handlers pass these to the
 * application's ZSController, which does the actual work.
 */
using System;
using Xamarin.Forms;
using ValraVo;
using SoundEngine3.AudioContent;
using SoundEngine3.DspPlugins;
using RaltaTo.Classes;
using RaltaTo.Classes.Primitives;

namespace RaltaTo.Controls.Sub
{
    internal class ZMixerChannelEffect : Grid, IDisposable
    {
        private IValraVoApplication mApplication;

        private MixerChannel mChannel;
        private BaseDspPluginInstance mEffect;

        internal ZButton ButtonEdit;
        internal ZButton ButtonRemove;

        public ZMixerChannelEffect()
        {
            // Column 0 takes all width left over after columns 1 and 2, which are each
            // XExt.XSize(80) wide.
            ColumnDefinitions.Add(new ColumnDefinition()
            {
                Width = new GridLength(1,GridUnitType.Star)
            });

            ColumnDefinitions.Add(new ColumnDefinition()
            {
                Width = XExt.XSize(80)
            });
            ColumnDefinitions.Add(new ColumnDefinition()
            {
                Width = XExt.XSize(80)
            });

            #region Label
            // No column is set here, so the edit button stays in the default column 0. Its text is
            // filled in by Initialize.
            ButtonEdit = new ZButton();
            ButtonEdit.Clicked += this.ButtonEdit_Clicked;
            this.Children.Add(ButtonEdit);
            #endregion

            #region Up/Down
            Grid upDown = new Grid();

            upDown.RowDefinitions.Add(new RowDefinition());
            upDown.RowDefinitions.Add(new RowDefinition());

            // Despite its variable name, this is the up arrow. It sits in row 0 of the small grid
            // by default.
            ZButton buttonEnabled = new ZButton()
            {
                Image = XamarinFormsHelper.ResourceImage("Images/Icons/arrow_up.png"),
                Padding = 1
            };
            buttonEnabled.Clicked += this.Up_Clicked;
            upDown.Children.Add(buttonEnabled);
            ZButton buttonRemove = new ZButton()
            {
                Image = XamarinFormsHelper.ResourceImage("Images/Icons/arrow_down.png"),
                Padding = 1
            };
            buttonRemove.Clicked += this.Down_Clicked;
            // Puts the down arrow in the second row, below the up arrow.
            buttonRemove.SetValue(Grid.RowProperty, 1);
            upDown.Children.Add(buttonRemove);

            this.Children.Add(upDown);
            // The last child is the upDown grid just added, so this places the arrow pair in
            // column 1.
            Children[Children.Count - 1].SetValue(Grid.ColumnProperty, 1);

            #endregion


            #region Remove
            ButtonRemove = new ZButton();
            ButtonRemove.Clicked += this.ButtonRemove_Clicked;
            ButtonRemove.BackgroundColor = GlobalColors.RedButtonColor;
            ButtonRemove.Image = XamarinFormsHelper.ResourceImage("Images/Icons/delete.png");
            this.Children.Add(ButtonRemove);
            // As with the arrows, the just-added delete button goes to the last column, 2.
            Children[Children.Count - 1].SetValue(Grid.ColumnProperty, 2);
            #endregion
        }

        /// <summary>
        /// Each argument is checked, and a null one throws ArgumentNullException before any field
        /// is set, so a failed call leaves the earlier state intact.
        /// </summary>
        public void Initialize(IValraVoApplication application, MixerChannel channel, BaseDspPluginInstance effect)
        {
            if (application == null)
                throw new ArgumentNullException("application");
            if (channel == null)
                throw new ArgumentNullException("channel");
            if (effect == null)
                throw new ArgumentNullException("effect");

            mApplication = application;
            mChannel = channel;
            mEffect = effect;

            ButtonEdit.Text = effect.Name;
        }

        private void Up_Clicked(object sender, EventArgs e)
        {
            // Reordering is left to the controller; this control changes none of its own layout.
            this.mApplication.Core.ZSController.MoveEffectIndexUp(mChannel, mEffect);
        }
        private void Down_Clicked(object sender, EventArgs e)
        {
            this.mApplication.Core.ZSController.MoveEffectIndexDown(mChannel, mEffect);
        }

        private void ButtonEdit_Clicked(object sender, EventArgs e)
        {
            mApplication.Core.ZSController.ShowDspWindow(mEffect);
        }

        private void ButtonRemove_Clicked(object sender, EventArgs e)
        {
            // Deletion goes through the controller, which receives false as its third argument;
            // this control does not remove itself from its parent.
            this.mApplication.Core.ZSController.DeleteEffect(mChannel,mEffect, false);
        }

        /// <summary>
        /// Only the channel and effect references are cleared; the application reference and the
        /// button click subscriptions stay in place.
        /// </summary>
        public void Dispose()
        {
            mChannel = null;
            mEffect = null;
        }
    }
}
