/*
 * Builds one mixer-channel strip: a stereo waveform and pan bar, a volume column with level
 * meters, and a grid of seven buttons bound to a MixerChannel. Dragging on the stereo or volume
 * area writes Pan or Volyme back to the channel and turns off scrolling of the mixerboard panel
 * until the mouse is released. The channel's OnPropertyChanged event keeps the toggle buttons in
 * step with its flags. The render handlers draw with colors assigned only in UpdateMixerChannel,
 * so that method has to run to give the strip its channel color.
 */
using ValraVo.Graphics.Components;
using ValraVo.Graphics.GUI;
using ValraVo.WindowsManager.Windows;
using SharpDepend.Datatypes;
using SoundEngine3.AudioContent;
using SoundEngine3.AudioProcessing;
using System;
using RaltaTo.Core.Utils;
using System.Collections.Generic;
namespace ValraVo.PageControls
{
	class MixerChannelPanel : Panel
	{
		#region VARS

		private MixerChannel mMixerChannel;
        private IValraVoApplication mApplication;

		private List<Button> mButtons = new List<Button>();
		public bool Highlight { get; internal set; }

		public Color MarkerColor = new Color(140, 85, 150, 255);

		double mOriginalPan;
		double mOriginalVolyme;



        private double mLeftValue;
        /// <summary>
        /// Held meter levels for the left and right channels, kept between render calls so the bars
        /// fall gradually instead of jumping.
        /// </summary>
        private double mRightValue;


		ScrollPanel mMixerboardScrollPanel;
		/// <summary>
		/// Amount the held meter level drops on each render call.
		/// </summary>
		const double SPEED = 0.06;


		#endregion                                    

		public MixerChannelPanel(IValraVoApplication application, ScrollPanel mixerboardScrollPanel, MixerChannel mixerChannel)
			: base(mixerboardScrollPanel.EngineCore)
		{
			// Child sizes below are percentages of this panel: the stereo area fills the top
			// strip, the name and index share the row at 10, and from 20 down the volume column
			// takes the left 19% and the button grid the rest.
			mMixerChannel = mixerChannel;
            mApplication = application;

			mMixerboardScrollPanel = mixerboardScrollPanel;
            BasicGuiManager manager = mixerboardScrollPanel.EngineCore;

			BackgroundColor = new Color(12, 12, 12);

			// Stereo-Meter
			Stereo = new Panel(manager, true);
			Stereo.BackgroundColor = Color.Black;
			Stereo.DimensionInProcent = true;
			Stereo.Width = 98;
			Stereo.Height = 9;
			Stereo.X = 1;
			Stereo.Y = 1;
			Stereo.Events.OnRender += Stereo_OnRender;
			Stereo.Events.OnMouseMoving += Stereo_OnMouseMoving;
            AddPart(Stereo);

            DisplayName = new Label(manager, true);
            DisplayName.BackgroundColor = Color.Black;
            DisplayName.DimensionInProcent = true;
            DisplayName.Width = 83;
            DisplayName.Height = 9;
            DisplayName.X = 1;
            DisplayName.Y = 10;
            AddPart(DisplayName);
			DisplayName.Text = mixerChannel.Name;
			DisplayName.AutoSize = true;

			ChannelIndex = new Label(manager, true);
            ChannelIndex.BackgroundColor = Color.Black;
			ChannelIndex.DimensionInProcent = true;
			ChannelIndex.Width = 14;
			ChannelIndex.Height = 6;
			ChannelIndex.X = 84;
			ChannelIndex.Y = 10;
			AddPart(ChannelIndex);
			// Called before AutoSize is set, so the index label already has text.
			UpdateIndexDisplay(mixerChannel);
			ChannelIndex.AutoSize = true;

			//VolymePanel
            Volyme = new Panel(manager, true);
			Volyme.BackgroundColor = new Color(35, 35, 35);
			Volyme.DimensionInProcent = true;
			Volyme.Width = 19;
			Volyme.Height = 79;
			Volyme.X = 1;
			Volyme.Y = 20;
			Volyme.Events.OnRender += Volyme_OnRender;
			Volyme.Events.OnMouseMoving += Volyme_OnMouseMoving;
			AddPart(Volyme);

			//btn panel
            Buttons = new Panel(manager, true);
            Buttons.BackgroundColor = new Color(80, 65, 65, 65);
			Buttons.DimensionInProcent = true;
			Buttons.Width = 79;
			Buttons.Height = 79;
			Buttons.X = 20;
			Buttons.Y = 20;
			AddPart(Buttons);

			//btns
            Mute = new Button(manager, true);
            // SetButton also registers each button in mButtons, which UpdateMixerChannel later
            // recolors.
            SetButton(Mute, 0);
            Mute.setTextureIcon("Images/Icons/mixerchannel_m.png");
            Mute.setColorIcon(Color.Gray);
            Mute.ActiveButton = true;
            Mute.IsActivated = mMixerChannel.Mute;
			Mute.OnClicked += (object a, double b, double c, int d) => {
                mMixerChannel.Mute = !mMixerChannel.Mute;
			};
			Buttons.AddPart(Mute);

            Solo = new Button(manager, true);
            SetButton(Solo, 1);
            Solo.setTextureIcon("Images/Icons/mixerchannel_s.png");
            Solo.setColorIcon(Color.Gray);
            Solo.ActiveButton = true;
            Solo.IsActivated = mMixerChannel.Solo;
			Solo.OnClicked += (object a, double b, double c, int d) => {
                mMixerChannel.Solo = !mMixerChannel.Solo;
			};
			Buttons.AddPart(Solo);

            FX = new Button(manager, true);
            SetButton(FX, 2);
            FX.setTextureIcon("Images/Icons/mixerchannel_fx.png");
            FX.setColorIcon(Color.Gray);
            FX.ActiveButton = true;
			FX.OnClicked += (object a, double b, double c, int d) => {
                mMixerChannel.FXEnable = !mMixerChannel.FXEnable;
			};
			Buttons.AddPart(FX);

            Input = new Button(manager, true);
            SetButton(Input, 3);
            Input.setTextureIcon("Images/Icons/mixerchannel_aux.png");
            Input.setColorIcon(Color.Gray);
			Input.OnClicked += (object a, double b, double c, int d) => {
                // Opens the inputs window for this channel; the chosen input comes back through
                // OnInputChoosen.
                mApplication.Core.Windows.ShowWindow<IAudioInputsWindow>(mMixerChannel).SetChooseInputCallback(OnInputChoosen);
			};
			Buttons.AddPart(Input);

			Rec = new Button(manager, true);
            Rec.setTextureIcon("Images/Icons/mixerchannel_record.png");
            SetButton(Rec, 4);
			Rec.ActiveButton = true;
			Rec.IsActivated = mMixerChannel.IsRecordable;
			// The record icon and the channel's IsRecordable flag are switched together on
			// activate and deactivate.
			Rec.OnDeactivate += (object a, double b, double c, int d) => {
                Rec.setTextureIcon("Images/Icons/mixerchannel_record.png");
                mMixerChannel.IsRecordable = false;
			};
			Rec.OnActivate += (object a, double b, double c, int d) => {
                Rec.setTextureIcon("Images/Icons/mixerchannel_record2.png");
                mMixerChannel.IsRecordable = true;
			};
            Buttons.AddPart(Rec);


			Edit = new Button(manager, true);
            SetButton(Edit, 5);
            Edit.setTextureIcon("Images/Icons/mixerchannel_edit.png");
			Edit.setColorIcon(Color.Gray);
			Edit.OnClicked+= Edit_OnClicked;
			Buttons.AddPart(Edit);

			Delete = new Button(manager, true);
            SetButton(Delete, 6);
            Delete.setTextureIcon("Images/Icons/delete.png");
            Delete.SetButtonColor(Color.Red);
			Delete.OnClicked += Delete_OnClicked;
			Buttons.AddPart(Delete);

			mMixerChannel.OnPropertyChanged += MixerChannel_OnPropertyChanged;
			// Called once so the toggle buttons match the channel's current state before any
			// change event.
			MixerChannel_OnPropertyChanged();
		}
        public override void OnMouseUp(double x, double y, int id)
        {
            base.OnMouseUp(x, y, id);
            // Turns scrolling back on after the drag handlers turned it off, so a drag on a
            // control does not also scroll the board.
            mMixerboardScrollPanel.Scrollable = true;
        }
        void UpdateIndexDisplay(MixerChannel mixerChannel)
        {
            // Adds one so the label counts from 1: the channel at index 0 shows "1".
            ChannelIndex.Text = StringUtils.ToString(mApplication.Core.SoundEngine.Mixerboard.GetMixerChannelIndex(mixerChannel) + 1);
        }

		void Delete_OnClicked(object sender, double x, double y, int id)
		{
            mApplication.Core.ZSController.RemoveMixerChannel(mMixerChannel, false);
		}

        void Edit_OnClicked(object sender, double x, double y, int id)
        {
            mApplication.Core.ZSController.ShowEditMixerChannelWindow(mMixerChannel);
        }


        #region AudioInput

        void OnInputChoosen(AudioInput audioInput)
        {
            mMixerChannel.AudioInputConnect = audioInput;
            // Choosing NoneAudioInput turns the record button off; any other input turns it on.
            if (audioInput is NoneAudioInput)
            {
                Rec.IsActivated = false;
                return;
            }
            Rec.IsActivated = true;
        }

        #endregion

		#region similar to HelperFXPlugin
		void MixerChannel_OnPropertyChanged()
		{
			FX.IsActivated = mMixerChannel.FXEnable;
			Solo.IsActivated = mMixerChannel.Solo;
            Mute.IsActivated = mMixerChannel.Mute;
            Rec.IsActivated = mMixerChannel.IsRecordable;
		}

		private void OnStereoMouseWheel(ref TouchLocation location)
		{
			mMixerChannel.ChangedByUser = true;
			// Each wheel unit moves the pan by 0.0001, so a wheel value of 120 changes it by
			// 0.012. ChangedByUser is set only for the length of this assignment.
			mMixerChannel.Pan += location.MouseWheel * 0.0001;
			mMixerChannel.ChangedByUser = false;
		}

        Color color;
        Color grayedColor;
        Color textGrayedColor;

        internal void UpdateMixerChannel()
        {
            color = new Color(mMixerChannel.Color);
            // Derives the strip palette from the channel color: a dimmed background tint and a
            // brighter, fully opaque text and icon color.
            grayedColor = color.Grayed(0.7) * 0.3;
            textGrayedColor = (grayedColor.Normalized) * 0.8;
            textGrayedColor.A = 255;
            DisplayName.SetTextColor(color);
            ChannelIndex.SetTextColor(color);
            

            BackgroundColor = grayedColor * 0.5;

            
            

            // Delete keeps all of its own styling, and Rec keeps its own text and icon color but
            // takes the background colors.
            foreach (Button button in mButtons)
            {
                if (button != Delete && button != Rec)
                {
                    button.SetTextColor(textGrayedColor);
                    button.setColorIcon(textGrayedColor);
                }
                if (button != Delete)
                {
                    button.SetButtonColor(grayedColor);
                    button.SetPressedBackgroundColor(grayedColor*1.5);
                }
            }

            DisplayName.Text = mMixerChannel.Name;
            UpdateIndexDisplay(mMixerChannel);
        }

		private void OnVolymeMouseWheel(ref TouchLocation location)
		{
			mMixerChannel.ChangedByUser = true;
			mMixerChannel.Volyme += location.MouseWheel * 0.0001;
			mMixerChannel.ChangedByUser = false;
		}

		void Stereo_OnMouseMoving(object sender, double x, double y, int id)
		{
			mMixerboardScrollPanel.Scrollable = false;
            mMixerChannel.ChangedByUser = true;
			// Maps the pointer across the stereo area to a pan from -1 to 1. With RealWidth 100
			// and x 75 past RealX, the result is 75/100*2-1 = 0.5; the left edge gives -1 and the
			// center 0.
			mMixerChannel.Pan = (1.0 / Stereo.RealWidth * (x - Stereo.RealX) * 2) - 1;           
            mMixerChannel.ChangedByUser = false;
		}

		void Stereo_OnRender(SharpDepend.IGraphicsDevice device, Parent parent)
		{
			double[] visualatorAudioLeft = mMixerChannel.VisualatorAudioLeft;
			double[] visualatorAudioRight = mMixerChannel.VisualatorAudioRight;

			// y1 is the vertical center of the area; each sample is drawn above or below it.
			double y1 = parent.Height * 0.5 + parent.Y;


			if (visualatorAudioLeft != null)
			{
				
				double distX = parent.Width / visualatorAudioLeft.Length;
				Vector2 lastVector = new Vector2();
				for (int i = 0; i < visualatorAudioLeft.Length; i++)
				{
					double value = visualatorAudioLeft[i];
					// Samples are clamped to [-1, 1], so a peak reaches at most half the height
					// away from the center.
					value = Math.Max(Math.Min(value, 1), -1);

					Vector2 vector = new Vector2(
						distX * i + parent.X,
						value * parent.Height * 0.5 + y1);

					// The first point is joined to itself, so the first line has zero length and
					// each later line joins neighboring samples.
					if (i == 0)
						lastVector = vector;

					device.DrawLine(vector, lastVector, color);
					lastVector = vector;
				}
			}
			else
			{
				// With no sample data, a flat line across the center is drawn.
				Vector2 v1 = new Vector2(parent.X, y1);
				Vector2 v2 = new Vector2(parent.Width + parent.X, y1);
				device.DrawLine(v1, v2, color);
			}



			Vector4 vec4 = new Vector4();
			vec4.Y1 = parent.Y;
			vec4.Y2 = parent.Height + vec4.Y1;

			// Positive pan fills from the center rightwards by Pan times half the width; otherwise
			// the fill runs leftwards from the center by -Pan times half the width, and zero pan
			// gives zero width.
			if (mMixerChannel.Pan > 0)
			{
				vec4.X1 = parent.Width * 0.5 + parent.X;
				vec4.X2 = parent.Width * 0.5 * mMixerChannel.Pan + vec4.X1;
			}
			else
			{
				double width = parent.Width * 0.5 * -mMixerChannel.Pan;
				vec4.X1 = parent.Width * 0.5 - width + parent.X;
				vec4.Width = width;
			}

			Color rectColor = color * 0.8;
			rectColor.A = 180;
			device.Draw(ref vec4, rectColor);

			// Draws a 2-pixel marker at the center over the same vertical span as the pan fill.
			vec4.X1 = parent.Width * 0.5 + parent.X - 1;
			vec4.X2 = parent.Width * 0.5 + parent.X + 1;
			device.Draw(ref vec4, rectColor);
		}
		void Volyme_OnMouseMoving(object sender, double x, double y, int id)
		{
			mMixerboardScrollPanel.Scrollable = false;
            mMixerChannel.ChangedByUser = true;

			double diff = mMixerChannel.MaxVolume - mMixerChannel.MinVolume;
			double onePx = 1 / diff;

			double val = (mMixerChannel.Volyme);
			double min = (mMixerChannel.MinVolume);
			double height = (Volyme.RealHeight);
			// Maps the pointer height to a volume from MinVolume at the bottom to MaxVolume at the
			// top. With RealHeight 200 and y 50 below RealY, the volume is MinVolume +
			// (Max-Min)*150/200, which is three quarters of the range.
			mMixerChannel.Volyme = diff / Volyme.RealHeight * ((Volyme.RealHeight) - (y - Volyme.RealY)) + mMixerChannel.MinVolume;

            mMixerChannel.ChangedByUser = false;
		}
		#endregion AudioMeter
		private void Volyme_OnRender(SharpDepend.IGraphicsDevice device, Parent parent)
		{
			//get VU-Meter Data outgoing
			double[] visualatorAudioLeft = mMixerChannel.VisualatorAudioLeft;
			double[] visualatorAudioRight = mMixerChannel.VisualatorAudioRight;

			// Without left sample data nothing is drawn here, including the volume bar.
			if (visualatorAudioLeft != null)
			{
				DrawVolymeMeters(device, ref parent);
				//audio meter1
				Vector4 vec4 = new Vector4();
				// The left meter covers 5% to 45% of the width and the right meter 55% to 95%.
				vec4.X1 = parent.SectWidth / 100 * 5 + parent.SectX;
				vec4.Width = parent.SectWidth / 100 * 40;

				CalculateAudioVolymeVisualizer(ref parent,
					visualatorAudioLeft, ref mLeftValue,
					ref vec4, SPEED);

				device.Draw(ref vec4, color);

				//audio meter2
				vec4 = new Vector4();
				vec4.X1 = parent.SectWidth / 100 * 55 + parent.SectX;
				vec4.Width = parent.SectWidth / 100 * 40;

				CalculateAudioVolymeVisualizer(ref parent,
					visualatorAudioRight, ref mRightValue,
					ref vec4, SPEED);


				device.Draw(ref vec4, color);

				//mixer volyme meter
				vec4 = new Vector4();
				vec4.X1 = parent.SectX;
				vec4.Width = parent.SectWidth;

				double diff = mMixerChannel.MaxVolume - mMixerChannel.MinVolume;
				// Bar height is the volume's share of the Min to Max range times the area height,
				// drawn up from the bottom; a volume at MinVolume gives an empty bar.
				double barHeight = 1 / diff * (mMixerChannel.Volyme - mMixerChannel.MinVolume) * parent.SectHeight;
				vec4.Y1 = parent.SectHeight - barHeight + parent.SectY;
				vec4.Height = barHeight;

				Color rectColor = color * 0.8;
				rectColor.A = 180;
				device.Draw(ref vec4, rectColor);
             
            }
		}

		private void DrawVolymeMeters(SharpDepend.IGraphicsDevice device, ref Parent parent)
		{
			// Draws 26 scale ticks, each 3 pixels high, from i 0 at the bottom edge upward, spaced
			// SectHeight/26 apart. Ticks 0 to 19 cover 20% of the width.
			for (int i = 0; i < 26; i++)
			{
				Vector4 vec4 = new Vector4();
				vec4.X1 = parent.SectX;
				vec4.Y1 = parent.SectY + (parent.SectHeight - (parent.SectHeight / 26d) * i) - 3;
				vec4.Width = parent.SectWidth*0.2;
				vec4.Height = 3;

				Color vmeterCol = new Color(60, 20, 255, 100);

				// Ticks 20 to 25 get different RGB values and span the full width; only tick 20 is
				// forced to alpha 255.
				if (i >= 20)
				{
					vmeterCol.R = 150;
					vmeterCol.G = 20;
                    vmeterCol.B = 10;

					vec4.Width = parent.SectWidth;
					if(i == 20)
						vmeterCol.A = 255;
				}

				device.Draw(ref vec4, vmeterCol);
			}
		}

		/// <summary>
		/// Sets the rectangle's vertical span to a level meter rising from the bottom of the area,
		/// and updates the held value passed in.
		/// </summary>
		private void CalculateAudioVolymeVisualizer(ref Parent parent, double[] audio, ref double value,
			ref Vector4 rectangle, double speed)
		{
			double level = 0;
			// The level is the mean absolute sample value: samples 0.5 and -0.3 give 0.4.
			for (int i = audio.Length - 1; i >= 0; i--)
			{
				double v = audio[i];
				level += v < 0 ? -v : v;
			}
			level /= audio.Length;

			// A louder level replaces the held value at once; then the value drops by speed each
			// call and never goes below 0. With a held value of 0.2 and a level of 0.4, the result
			// is 0.4 - 0.06 = 0.34.
			if (level > value)
				value = level;

			if (value > 0)
				value -= speed;
			if (value < 0)
				value = 0;

			double levelHeight = value * parent.SectHeight;

			rectangle.Y1 = parent.SectHeight - levelHeight + parent.SectY;
			rectangle.Y2 = parent.SectHeight + parent.SectY;
		}


		/// <summary>
		/// Lays out the seven buttons in a two-column grid: an even position goes in the left
		/// column at X 1, an odd one in the right at X 51, and each row sits 25% lower.
		/// </summary>
		private void SetButton(Button button, int position)
		{
			button.BackgroundColor = new Color(55, 55, 55);
			button.setBgColorPressed(new Color(105, 145, 255));
			int y = position / 2;

			double moveDown = y / 4d;

			button.DimensionInProcent = true;
			button.Width = 48;
			// Height grows slightly on lower rows. Position 0 gives Height 24 and Y 0; position 5
			// is in row 2, so moveDown is 0.5, Height is 24.5 and Y is 50.25.
			button.Height = 25d - 1d * (1 - moveDown);
			button.X = 50 * (position % 2) + 1;
			button.Y = 25 * y + 0.5 * moveDown;
			mButtons.Add(button);

		}
        private Panel Stereo;
        private Label ChannelIndex;
        private Label DisplayName;
        private Panel Volyme;
        private Panel Buttons;
		private Button Mute;
        private Button Solo;
        private Button FX;
        private Button Input;
        private Button Rec;
        private Button Edit;
        private Button Delete;
    }
}
