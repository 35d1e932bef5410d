/*
 * Callbacks for three dialog kinds: a button choice, text input and a file path, each with an
 * object parameter.
 */
namespace SharpDepend
{
    public delegate void DialogResultCallback(DialogButtonResult result, object parameter);
    public delegate void DialogInputDialoigCallback(bool accepted, string input, object parameter);
    public delegate void DialogOpenSaveFileDialoigCallback(bool accepted, string path, object parameter);
}
