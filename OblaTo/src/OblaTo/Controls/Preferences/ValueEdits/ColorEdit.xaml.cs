/*
 * Wraps a color picker as a preference editor: each change of the picker's selected color is
 * relayed as a general value-changed event, then as a typed color event, and GetElement hands out
 * the control itself.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ValraVo.Preference;

namespace OblaTo.Controls.Preferences.ValueEdits
{
	/// <summary>
	/// Interaction logic for ColorEdit.xaml
	/// </summary>
	public partial class ColorEdit : UserControl, IPreferenceValueEdit
	{
		public string EditName { get; set; }

		public event Action OnValueChanged;

		public event Action<Color> OnColorChanged;

		public ColorEdit()
		{
			InitializeComponent();

			// ColorPick exists only after InitializeComponent, so this subscription must follow
			// it.
			ColorPick.SelectedColorChanged += ColorPick_SelectedColorChanged;
		}

		void ColorPick_SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<Color> e)
		{
			if (OnValueChanged != null)
				OnValueChanged();

			if (OnColorChanged != null)
				OnColorChanged(e.NewValue);
		}

		#region IPreferenceValueEdit Members

		public TElement GetElement<TElement>() where TElement : class
		{
			// Yields null when the control cannot be cast to TElement.
			return this as TElement;
		}

		#endregion
	}
}
