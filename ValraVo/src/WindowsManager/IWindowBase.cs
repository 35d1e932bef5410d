/*
 * Window shell that holds content, is shown with a parameter or closed, and raises OnClosing.
 */
using System;

namespace ValraVo.WindowsManager
{
    public interface IWindowBase
    {
        String Title { get; set; }

        IWindowContent Window { get; }

        bool IsOpen { get; }

        void Show(Object parameter);
        void Close();

        event Action OnClosing;
    }
}
