/*
 * Double value control with a minimum and a maximum, an event for value changes, and a free Tag
 * object.
 */
namespace ValraVo.Graphics.Components.Interfaces
{
	public interface IMinMaxValueControl
	{
		event EventOnValueChanged OnValueChanged;

		double Value
		{
			get;
			set;
		}

		double MaxValue
		{
			get;
			set;
		}

		double MinValue
		{
			get;
			set;
		}

		object Tag
		{
			get;
			set;
		}
	}
}
