/*
 * Shows a file-valued parameter as a row whose button opens a file dialog filtered by the
 * parameter's space-separated extensions. The chosen file is copied into the album through the
 * controller, and the returned item becomes the parameter's RawObjectValue.
 */
using System;
using System.Text;
using static SharpDepend.Manager;
using SoundEngine3.DspPlugins.Meta;
using Xamarin.Forms;
using RaltaTo.Core.DspHost;
using ValraVo;
using RaltaTo.Classes;
using RaltaTo.Classes.Primitives;

namespace RaltaTo.Controls.Sub.ListItems
{
	class ParameterFileListboxItem : Grid, IParameterControl, IDisposable
	{
		private static readonly string NO_FILE_SET = "File not set.";

		private IValraVoApplication mApplication;

		public ParameterProperties Parameter { get; private set; }


		internal ZLabel ParameterLabel;
		internal ZLabel ParameterDisplay;
		internal ZButton ParameterButton;

		public ParameterFileListboxItem(ParameterProperties parameter, IValraVoApplication application)
		{
			InitializeComponent();

			mApplication = application;

			Parameter = parameter;

			ParameterLabel.Text = Parameter.Label;
			ParameterDisplay.Text = Parameter.Display;

			// The button shows the current file's display text, or a fixed notice when none is
			// set.
			if (parameter.Display == null)
			{
				ParameterButton.Text = NO_FILE_SET;
			}
			else
			{
				ParameterButton.Text = parameter.Display;
			}

			parameter.OnValueChanged += parameter_OnValueChanged;
		}

		private void InitializeComponent()
		{
			ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20, GridUnitType.Star) });
			ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40, GridUnitType.Star) });
			ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20, GridUnitType.Star) });
			ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20, GridUnitType.Star) });

			if (Device.OS == TargetPlatform.WinPhone)
			{
				this.SetXHeight(80);
			}
			else
			{
				this.SetXHeight(70);
			}

			ParameterLabel = new ZLabel();
			Children.Add(ParameterLabel);

			ParameterButton = new ZButton();
			ParameterButton.Clicked += ButtonClicked;
			SetColumn(ParameterButton, 1);
			Children.Add(ParameterButton);

			ParameterDisplay = new ZLabel();
			SetColumn(ParameterDisplay, 2);
			Children.Add(ParameterDisplay);
		}

		void parameter_OnValueChanged(SoundEngine3.DspPlugins.Meta.ParameterProperties parameter)
		{
		}


		private void ButtonClicked(object sender, EventArgs e)
		{
			StringBuilder builder = new StringBuilder();
			// Each extension becomes a description and pattern pair, and the pairs are joined by
			// '|': "wav ogg" yields "wav|wav|ogg|ogg".
			string[] extensions = Parameter.FileExtensions.Split(' ');

			for (int i = 0; i < extensions.Length; i++)
			{
				string extension = extensions[i];
				builder.Append(extension);
				builder.Append('|');
				builder.Append(extension);

				if (i != extensions.Length - 1)
				{
					builder.Append('|');
				}
			}

			DialogManager.OpenFile("Open file", builder.ToString(), "", Done, null);
		}

		private void Done(bool success, string file, object parameter)
		{
			// A cancelled or failed dialog leaves the parameter unchanged.
			if (success)
			{
				var fileItem = mApplication.Core.ZSController.CopyFileItemToAlbum(file);

				Parameter.RawObjectValue = fileItem;
			}
		}

		public void InsertParameterControlState(bool isInserting)
		{
		}

		public void Dispose()
		{
			Parameter.OnValueChanged -= parameter_OnValueChanged;
			// Parameter is cleared after unhooking, so Dispose must be the last call made on this
			// item.
			Parameter = null;
		}
	}
}
