/*
 * Builds a touch button as a Grid holding an optional label and image, with a touch panel re-added
 * last whenever either is added so it lies above them. Panel events drive a hover tint and a
 * pressed color. On release, TouchUp fires, then Clicked if the press was shorter than
 * MaxHoldInterval, then the background fades back to the base color. A separate Highlight state
 * animates between the base color and HighlightColor, and while it is on the hover and press tints
 * are skipped. The base color is kept apart from the Grid's real background, so tints and
 * animations never overwrite it.
 */
using System;
using SharpDepend.Classes;
using SharpDepend.Datatypes;
using RaltaTo.Wrappers.Elements;
using Xamarin.Forms;
using SharpDepend.XamarinForms;
using ValraVo.ColorManager;
using SharpDepend;

namespace RaltaTo.Classes.Primitives
{
	public class ZButton : Grid, IGlobalColors
	{
		public static readonly BindableColor ZS_Background;
		public static readonly BindableColor ZS_TextColor;

		/// <summary>
		/// Creates the two theme colors once per type; their names must match the cases in
		/// SetColor, which throws NotSupportedException for any other name.
		/// </summary>
		static ZButton()
		{
			ZS_Background = new BindableColor("Background", SharpDepend.Datatypes.Color.DarkGray, typeof(ZButton));
			ZS_TextColor = new BindableColor("TextColor", SharpDepend.Datatypes.Color.Black, typeof(ZButton));
			ZS_Background.Tap();
			ZS_TextColor.Tap();
		}

		/// <summary>
		/// Background goes through ZBackgroundColor, so an active highlight stays visible;
		/// TextColor is silently dropped while no label exists yet.
		/// </summary>
		public void SetColor(string colorName, SharpDepend.Datatypes.Color color)
        {
            switch (colorName)
			{
				case "Background":
					ZBackgroundColor = XamarinFormsHelper.GetColor(color);
					break;
				case "TextColor":
					TextColor = XamarinFormsHelper.GetColor(color);
					break;
				default: throw new System.NotSupportedException(colorName);
			}
        }

		private TimeSpan mAnimateSpeed = new TimeSpan(0, 0, 0, 0, 100);

		public TimeSpan MaxHoldInterval { get; set; } = new TimeSpan(0, 0, 0, 1);

		private SmartBoxView mTouch = new SmartBoxView();
		private ZLabel mLabel;
		private Image mImage;
		private bool mHighlight;
		/// <summary>
		/// The user's base color; base.BackgroundColor holds what is shown, which differs during
		/// hover, press, highlight and fades.
		/// </summary>
		private Xamarin.Forms.Color mOriginalBackgroundColor;
		private bool mTouchDown;

		public event EventHandler TouchDown, TouchUp, Clicked;
		public bool LockClick { get; set; }

		public Xamarin.Forms.Color HighlightColor { get; set; }

		public Xamarin.Forms.Color ZBackgroundColor
		{
			get { return mOriginalBackgroundColor; }
			set
			{
				mOriginalBackgroundColor = value;
				if (!Highlight)
				{
					base.BackgroundColor = value;
				}
			}
		}

		/// <summary>
		/// Hides Grid.BackgroundColor so outside callers always set the base color; this class
		/// writes base.BackgroundColor to change only what is shown.
		/// </summary>
		public new Xamarin.Forms.Color BackgroundColor
		{
			get { return ZBackgroundColor; }
			set { ZBackgroundColor = value; }
		}

		/// <summary>
		/// Setting the same value again does nothing. A change fades over mAnimateSpeed in either
		/// direction; a running fade is stopped and its handle reused, so one highlight animation
		/// exists per button.
		/// </summary>
		public bool Highlight
		{
			get { return mHighlight; }
			set
			{
				if (this.mHighlight != value)
				{
					this.mHighlight = value;
					if (value == true)
					{
						ColorAnim data = new ColorAnim
						{
							From = mOriginalBackgroundColor,
							To = HighlightColor
						};
						if (mCurrentHighlightAnimation == null)
						{
							mCurrentHighlightAnimation =
							AnimationUtils<ColorAnim>.Run(mAnimateSpeed,
							HighlightAnimation, data);
						}
						else
						{
							AnimationUtils<ColorAnim>.Stop(mCurrentHighlightAnimation);
							AnimationUtils<ColorAnim>.ReuseRun(mCurrentHighlightAnimation,
								mAnimateSpeed, HighlightAnimation, data);
						}
					}
					else
					{
						ColorAnim data = new ColorAnim
						{
							From = HighlightColor,
							To = mOriginalBackgroundColor
						};
						if (mCurrentHighlightAnimation == null)
						{
							mCurrentHighlightAnimation =
							AnimationUtils<ColorAnim>.Run(mAnimateSpeed,
							HighlightAnimation, data);
						}
						else
						{
							AnimationUtils<ColorAnim>.Stop(mCurrentHighlightAnimation);
							AnimationUtils<ColorAnim>.ReuseRun(mCurrentHighlightAnimation,
								mAnimateSpeed, HighlightAnimation, data);
						}
					}
				}
			}
		}

		private CurrentAnimation<ColorAnim> mCurrentHighlightAnimation = null;

		private struct ColorAnim
		{
			public Xamarin.Forms.Color From;
			public Xamarin.Forms.Color To;
		}

		/// <summary>
		/// Blends each channel linearly in 0–255 space, e.g. From red 200, To red 100 at value 0.5
		/// gives 200 + (−100 × 0.5) = 150, then 150/255 ≈ 0.59. On finish the exact target color is
		/// set.
		/// </summary>
		private void HighlightAnimation(double value, bool finish, ColorAnim data)
		{
			if (finish)
			{
				base.BackgroundColor = data.To;
			}
			else
			{
				SharpDepend.Datatypes.Color col2 = XamarinFormsHelper.GetColor(data.To);

				SharpDepend.Datatypes.Color col1 = XamarinFormsHelper.GetColor(data.From);
				int mA = col2.A - col1.A;
				int mR = col2.R - col1.R;
				int mG = col2.G - col1.G;
				int mB = col2.B - col1.B;
				double a = (col1.A + mA * value) / 255.0;
				double r = (col1.R + mR * value) / 255.0;
				double g = (col1.G + mG * value) / 255.0;
				double b = (col1.B + mB * value) / 255.0;

				base.BackgroundColor = new Xamarin.Forms.Color(r, g, b, a);
			}
		}

		public ZButton()
		{
			ZBackgroundColor = GlobalColors.ButtonColor;
			HighlightColor = GlobalColors.PressedButtonColor;
			Padding = 6.0;
			BindableColor.Registrate(this);
			mTouch.TouchHover += MTouch_TouchHover;
			mTouch.TouchLeave += MTouch_TouchLeave;
			mTouch.TouchDown += MTouch_TouchDown;
			mTouch.TouchUp += MTouch_TouchUp;
		}

		/// <summary>
		/// Brightens each channel of the base color by 0.1, capped at 1.0 (0.95 becomes 1.0); the
		/// three-argument color is fully opaque.
		/// </summary>
		private void MTouch_TouchHover(object sender, long e)
		{
			if (!IsEnabled)
			{
				return;
			}
			if (!LockClick && !Highlight)
			{
				global::Xamarin.Forms.Color col = new global::Xamarin.Forms.Color(
					Math.Min(1.0, BackgroundColor.R + 0.1),
					Math.Min(1.0, BackgroundColor.G + 0.1),
					Math.Min(1.0, BackgroundColor.B + 0.1));
					base.BackgroundColor = col;
			}
		}

		private void MTouch_TouchLeave(object sender, long e)
		{
			if (!Highlight)
			{
				base.BackgroundColor = mOriginalBackgroundColor;
			}
		}

		private DateTime mMaxHoldIntervalTime;
		/// <summary>
		/// When LockClick is set nothing is recorded, so the following TouchUp raises no events
		/// either.
		/// </summary>
		private void MTouch_TouchDown(object sender, long e)
		{
			if (!IsEnabled)
			{
				return;
			}
			if (!LockClick)
			{
				mMaxHoldIntervalTime = DateTime.Now + MaxHoldInterval;
				mTouchDown = true;
				if (!Highlight)
				{
					base.BackgroundColor = GlobalColors.HighlightButtonColor;
				}
				TouchDown?.Invoke(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Acts only after a recorded TouchDown and does not check IsEnabled; the fade back starts
		/// from PressedButtonColor.
		/// </summary>
		private void MTouch_TouchUp(object sender, long e)
		{
			if (mTouchDown)
			{
				TouchUp?.Invoke(this, EventArgs.Empty);
				if (DateTime.Now < mMaxHoldIntervalTime)
				{
					Clicked?.Invoke(this, EventArgs.Empty);
				}
				if (!Highlight)
				{
					AnimationUtils<Xamarin.Forms.Color>.Run(mAnimateSpeed,
										ClickAnimation, GlobalColors.PressedButtonColor);
				}
				mTouchDown = false;
			}
		}

		/// <summary>
		/// Runs both handlers back to back, so Clicked fires unless the button is disabled or
		/// LockClick is set.
		/// </summary>
		public void RaiseClicked()
		{
			MTouch_TouchDown(null, 0);
			MTouch_TouchUp(null, 0);
		}

		/// <summary>
		/// Reads mOriginalBackgroundColor on every frame, so a base color changed mid-fade becomes
		/// the new target; the finish flag is ignored.
		/// </summary>
		private void ClickAnimation(double value, bool finish, Xamarin.Forms.Color data)
		{
			SharpDepend.Datatypes.Color col2 = XamarinFormsHelper.GetColor(mOriginalBackgroundColor);

			SharpDepend.Datatypes.Color col1 = XamarinFormsHelper.GetColor(data);
			int mA = col2.A - col1.A;
			int mR = col2.R - col1.R;
			int mG = col2.G - col1.G;
			int mB = col2.B - col1.B;
			double a = (col1.A + mA * value) / 255.0;
			double r = (col1.R + mR * value) / 255.0;
			double g = (col1.G + mG * value) / 255.0;
			double b = (col1.B + mB * value) / 255.0;

			base.BackgroundColor = new Xamarin.Forms.Color(r, g, b, a);
		}

		/// <summary>
		/// Creates the label through Text if needed, then sets its height to 1.3 times the size,
		/// e.g. 20 gives 26.
		/// </summary>
		public double FontSize
		{
			set
			{
				if (mLabel == null)
				{
					this.Text = "";
				}

				mLabel.FontSize = value;
				mLabel.HeightRequest = value * 1.3;
			}
			get
			{
				if (mLabel == null)
					return 0;

				return mLabel.FontSize;
			}
		}

		/// <summary>
		/// The first set creates the label and lifts the touch panel above it; read only after a
		/// value has been set, since mLabel starts null.
		/// </summary>
		public string Text
		{
			get
			{
				return mLabel.Text;
			}
			set
			{
				if (mLabel == null)
				{
					mLabel = new ZLabel();
					mLabel.LineBreakMode = LineBreakMode.NoWrap;
					mLabel.TextColor = GlobalColors.ButtonTextColor;
					mLabel.SizeChanged += MLabel_SizeChanged;
					Children.Add(mLabel);
					AddOnTop(mTouch);
				}
				mLabel.Text = value;
			}
		}

		private void AddOnTop(View touchPanel)
		{
			if (mTouchPanel != null && Children.Contains(mTouchPanel))
			{
				Children.Remove(mTouchPanel);
			}
			Children.Add(touchPanel);
			mTouchPanel = touchPanel;
		}
		private bool mSizeChangedNow = false;
		private View mTouchPanel;
		/// <summary>
		/// The flag stops size changes made by AutoTextSizeLabel from re-entering this handler
		/// while it runs.
		/// </summary>
		private void MLabel_SizeChanged(object sender, EventArgs e)
		{
			if (!mSizeChangedNow)
			{
				mSizeChangedNow = true;
				XamarinFormsHelper.AutoTextSizeLabel(mLabel);
				mSizeChangedNow = false;
			}
		}

		/// <summary>
		/// A non-null value adds the image once and lifts the touch panel above it; null removes it
		/// from the grid but keeps the object and clears its Source.
		/// </summary>
		public ImageSource Image
		{
			get
			{
				return mImage.Source;
			}
			set
			{
				if (value != null)
				{
					if (mImage == null)
					{
						mImage = new Image();
					}
					if (!Children.Contains(mImage))
					{
						Children.Add(mImage);
						AddOnTop(mTouch);
					}
				}
				else
				{
					if (mImage != null)
					{
						Children.Remove(mImage);
					}

				}
				if (mImage != null)
				{
					this.mImage.Source = value;
				}
			}
		}

		public Xamarin.Forms.Color TextColor
		{
			get
			{
				if (mLabel == null)
					return Xamarin.Forms.Color.Black;

				return mLabel.TextColor;
			}
			set
			{
				if (mLabel == null)
					return;

				mLabel.TextColor = value;
			}
		}

		/// <summary>
		/// Each call adds another 60-unit column and a fill column; the touch panel spans two
		/// columns only if it already exists.
		/// </summary>
		public void SetImageToLeft()
		{
			this.ColumnDefinitions.Add(new ColumnDefinition
			{
				Width = 60
			});
			this.ColumnDefinitions.Add(new ColumnDefinition
			{
			});
			if (mImage == null)
			{
				mImage = new Image();
			}
			if (mLabel == null)
			{
				this.Text = "";
			}

			Grid.SetColumn(this.mImage, 0);
			Grid.SetColumn(this.mLabel, 1);

			if(mTouchPanel != null && ColumnDefinitions.Count > 1)
			{
				Grid.SetColumnSpan(mTouchPanel, 2);
			}
		}
		public string Tag
		{
			get;
			internal set;
		
		}
	}
}
