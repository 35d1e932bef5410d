/*
 * Content that is initialized with the application and its host window, then notified with the
 * show parameter.
 */
using System;

namespace ValraVo.WindowsManager
{
    public interface IWindowContent
    {
        String Title { get; }
        void Initialize(
            IValraVoApplication application,
            IWindowBase window);
        void OnShown(Object parameter);
    }
}
