using System;
using OblaTo.Classes;
using ValraVo;
using ValraVo.WindowsManager;

namespace OblaTo.Windows
{
    /// <summary>
    /// Hosts a window content T in a tool window owned by the main window (the desktop twin of
    /// the mobile BaseWindow). Closing hides the window, so the same content is shown again.
    /// </summary>
    public class BaseWindow<T> : IWindowBase where T : class, IWindowContent, new()
    {
        public ZWindow ParentWindow { get; private set; }
        public T WindowContent { get; private set; }
        public IWindowContent Window { get { return WindowContent; } }

        public event Action OnClosing;

        public BaseWindow(IValraVoApplication application)
        {
            WindowContent = new T();
            ParentWindow = WindowFactory.GetToolWindow(WindowContent.Title ?? string.Empty, WindowContent, application.HostWindow);
            // The factory hides the window instead of closing it and reports that as hiding.
            ParentWindow.OnHiding += () => OnClosing?.Invoke();
            WindowContent.Initialize(application, this);
        }

        public string Title
        {
            get { return ParentWindow.Title; }
            set { ParentWindow.Title = value; }
        }

        public bool IsOpen
        {
            get { return ParentWindow.IsVisible; }
        }

        /// <summary>
        /// The content gets the parameter before the window shows; the title follows the content.
        /// </summary>
        public void Show(object parameter)
        {
            WindowContent.OnShown(parameter);
            ParentWindow.Title = WindowContent.Title ?? string.Empty;
            ParentWindow.Show();
            ParentWindow.Activate();
        }

        public void Close()
        {
            ParentWindow.Close();
        }
    }
}
