/*
 * Presents a whole-step plugin parameter as a picker row and keeps the two in sync both ways. The
 * constructor fills the picker with one entry per value from MinValue to MaxValue, using enum
 * labels for an IEnumParameter, and selects the entry for RawValue. Picker changes write back to
 * RawValue, and parameter changes come in through OnValueChanged and are passed to the main
 * thread. The optional edit-animation button opens the controller's animation editor and recolours
 * the row by whether the parameter is animated.
 */
using System;
using SharpDepend.Datatypes;
using static SharpDepend.Manager;
using SoundEngine3.DspPlugins;
using SoundEngine3.DspPlugins.Meta;
using Xamarin.Forms;
using Color = Xamarin.Forms.Color;
using RaltaTo.Core.Album;
using RaltaTo.Core.DspHost;
using ValraVo;
using ValraVo.DspHost;
using RaltaTo.Classes;
using RaltaTo.Classes.Primitives;

namespace RaltaTo.Controls.Sub.ListItems
{
	/// <summary>
	/// Packs construction options into a BitVector8. The implicit conversion lets a caller pass the
	/// bit vector directly, and bit 0 decides whether the edit-animation button is created.
	/// </summary>
	public struct ParameterComboboxListboxItemDescription
	{
		BitVector8 mParameters;

		public static implicit operator ParameterComboboxListboxItemDescription(BitVector8 value)
		{
			return new ParameterComboboxListboxItemDescription { mParameters = value };
		}

		public bool Editable { get { return mParameters.Value0; } set { mParameters.Value0 = value; } }
	}

	class ParameterComboboxListboxItem : Grid, IParameterControl, IDisposable
	{
		private IValraVoApplication mApplication;
		/// <summary>
		/// True only while SetSliderValue moves the picker, so the SelectedIndexChanged it raises
		/// marks the write as not made by the user.
		/// </summary>
		private bool mFromNonUser;
		private double mRealValue;

		internal ZLabel ParameterLabel;
		internal ZLabel ParameterDisplay;
		internal ZPicker ParameterSlider;
		internal ZButton ParameterEditAnimation;
		private bool mIsInserting;

		public ParameterProperties Parameter { get; private set; }

		public ParameterComboboxListboxItem(IValraVoApplication application, ParameterProperties parameter, ParameterComboboxListboxItemDescription parameters)
			: base()
		{
			mApplication = application;
			InitializeComponent(parameters.Editable);

			ParameterLabel.Text = parameter.Label;
			ParameterDisplay.Text = parameter.Display == null ? "null" : parameter.Display.TrimStart('_');
			int val = (int)parameter.RawValue;

			if (Device.OS == TargetPlatform.WinPhone)
			{
				this.SetXHeight(80);
			}
			else
			{
				this.SetXHeight(70);
			}

			ParameterSlider.SelectedIndexChanged += ParameterSlider_SelectedIndexChanged;
			parameter.OnValueChanged += parameter_OnValueChanged;
			HorizontalOptions = LayoutOptions.FillAndExpand;

			if (parameter is IEnumParameter)
			{
				uint[] indices = (parameter as IEnumParameter).GetIndices();

				for (int i = (int)parameter.MinValue; i <= (int)parameter.MaxValue; i++)
				{
					string val1 = (parameter as IEnumParameter).GetValue((int)indices[i]);
					ParameterSlider.Items.Add(val1.TrimStart('_'));
				}
			}
			else
			{
				for (int i = (int)parameter.MinValue; i <= (int)parameter.MaxValue; i++)
				{
					ParameterSlider.Items.Add(i.ToString());
				}
			}


			// The picker index is the offset from MinValue: with MinValue 2, MaxValue 5 and
			// RawValue 4, the items are 2 to 5 and index 2 is selected. Parameter is still null
			// here, so the SelectedIndexChanged this raises writes nothing back.
			ParameterSlider.SelectedIndex = val - (int)parameter.MinValue;

			Parameter = parameter;

			// The button exists only for editable rows, so the first colouring happens only for
			// them.
			if (ParameterEditAnimation != null)
			{
				OnEditParameterChanged();
			}
		}

		private void InitializeComponent(bool editable)
		{
			BackgroundColor = Color.Transparent;

			ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20, GridUnitType.Star) });
			ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40, GridUnitType.Star) });
			ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20, GridUnitType.Star) });
			ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20, GridUnitType.Star) });

			ParameterLabel = new ZLabel();
			ParameterLabel.BackgroundColor = Color.Transparent;
			Children.Add(ParameterLabel);

			ParameterSlider = new ZPicker();
			ParameterSlider.BackgroundColor = Color.Transparent;
			SetColumn(ParameterSlider, 1);
			Children.Add(ParameterSlider);

			ParameterDisplay = new ZLabel();
			ParameterDisplay.BackgroundColor = Color.Transparent;
			SetColumn(ParameterDisplay, 2);
			Children.Add(ParameterDisplay);

			if (editable)
			{
				ParameterEditAnimation = new ZButton();
				ParameterEditAnimation.Clicked += ParameterEditAnimation_Clicked;
				SetColumn(ParameterEditAnimation, 3);
				Children.Add(ParameterEditAnimation);
			}
		}

		void ParameterEditAnimation_Clicked(object sender, EventArgs e)
		{
			mApplication.Core.ZSController.ShowEditParameterAnimation(Parameter, OnEditParameterChanged);
		}


		void OnEditParameterChanged()
		{
			if (mApplication.Core.ZSController.ParameterIsAnimated(Parameter))
			{
				ParameterEditAnimation.Text = "*Edit animation";
				BackgroundColor = GlobalColors.OrangeTextColor;
			}
			else
			{
				ParameterEditAnimation.Text = "Edit animation";
				BackgroundColor = GlobalColors.ZGlobalGridColor;
			}
		}

		void parameter_OnValueChanged(ParameterProperties parameter)
		{
			// Value changes can arrive off the UI thread, so the picker and display are updated on
			// the main thread.
			Device.BeginInvokeOnMainThread(() => SetSliderValue(parameter));
		}

		void SetSliderValue(SoundEngine3.DspPlugins.Meta.ParameterProperties parameter)
		{
			mFromNonUser = true;
			ParameterDisplay.Text = parameter.Display == null ? "null" : parameter.Display.TrimStart('_');
			ParameterSlider.SelectedIndex = (int)parameter.RawValue - (int)parameter.MinValue;
			mFromNonUser = false;
		}

		void ParameterSlider_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (!mIsInserting)
			{
				var parameter = Parameter;

				if (parameter != null)
				{
					// When the owner's UIAdapter is an UndoRedoDspPluginInstance, the write is
					// wrapped in its MouseDown and MouseUp calls.
					BaseDspPluginInstance owner = parameter.Owner as BaseDspPluginInstance;
					UndoRedoDspPluginInstance owner1 = null;

					if (owner != null)
					{
						owner1 = owner.UIAdapter as UndoRedoDspPluginInstance;
					}

					if (owner1 != null)
					{
						owner1.MouseDown();
					}

					if (parameter.Owner != null)
						parameter.Owner.ChangedByUser = !mFromNonUser; //if we were the cause, put ChangedByUser back on, so the program knows this value should be saved.

					// This reverses the mapping used to fill the picker: index 3 with MinValue 2
					// sets RawValue to 5. ChangedByUser is reset to false right after the write.
					double val = ParameterSlider.SelectedIndex + (int)parameter.MinValue;
					parameter.RawValue = val;

					if (parameter.Owner != null)
						parameter.Owner.ChangedByUser = false;

					if (owner1 != null)
					{
						owner1.MouseUp();
					}
				}
			}
		}

		public void InsertParameterControlState(bool isInserting)
		{
			// While inserting, picker changes are not written to the parameter, and in either
			// state the picker is resynced from the parameter's current value.
			mIsInserting = isInserting;
			SetSliderValue(Parameter);
		}

		public void Dispose()
		{
			ParameterSlider.SelectedIndexChanged -= ParameterSlider_SelectedIndexChanged;
			Parameter.OnValueChanged -= parameter_OnValueChanged;
		}
	}
}
