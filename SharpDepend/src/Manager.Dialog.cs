/*
 * Abstract dialog service. Each convenience Show overload fills in defaults and ends in the single
 * abstract six-argument Show, so an implementation overrides only the abstract members.
 */
namespace SharpDepend {
    public abstract class IDialogManager {
        public void Show(string message, string title, DialogIcon dialogIcon) {
            // Uses an Ok button and passes null for both the callback and the parameter.
            Show(message, title, DialogButtons.Ok, dialogIcon, null, null);
        }
        public void Show(string message, string title, DialogIcon dialogIcon, DialogResultCallback result) {
            // Goes through the five-argument overload, which adds the null parameter.
            Show(message, title, DialogButtons.Ok, dialogIcon, result);
        }
        public void Show(string message, string title, DialogButtons dialogButtons, DialogIcon dialogIcon, DialogResultCallback result) {
            // The parameter is always null on this path.
            Show(message, title, dialogButtons, dialogIcon, result, null);
        }
        public abstract void Show(string message, string title, DialogButtons dialogButtons, DialogIcon dialogIcon, DialogResultCallback result, object parameter);
        public abstract void Input(string label, string title, string defaultInput, DialogInputDialoigCallback result, object parameter);

        public abstract void OpenFile(string title, string extensions, string defaultPath, DialogOpenSaveFileDialoigCallback result, object parameter);
        public abstract void SaveFile(string title, string extensions, string defaultPath, DialogOpenSaveFileDialoigCallback result, object parameter);
        public abstract void OpenFolder(string title, string defaultPath, DialogOpenSaveFileDialoigCallback result, object parameter);
    }
}
