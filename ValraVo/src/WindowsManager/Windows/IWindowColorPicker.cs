/*
 * Colour picker window that is given the callback receiving colour changes.
 */
namespace ValraVo.WindowsManager.Windows
{
	public interface IWindowColorPicker
		: IWindowContent
	{
		void SetColorChangedCallback(EventOnColorChanged callback);
	}
}
