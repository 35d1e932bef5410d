/*
 * Creates a ZWindow for the application's Navigator with the given title; application must be an
 * App, or the cast throws InvalidCastException.
 */
using ValraVo;
using ValraVo.WindowsManager;
using PrireNex_3;

namespace RaltaTo.Classes
{
    public class WindowFactory
    {
        public static ZWindow GetToolWindow(string title, object WindowContent, IValraVoApplication application)
        {
            return new ZWindow(((App)application).Navigator) { Title = title };
        }
    }
}
