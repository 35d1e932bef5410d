/*
 * The icon kinds a dialog can carry, None among them.
 */
namespace SharpDepend
{
    public enum DialogIcon
    {
        None,
        Information,
        Warning,
        Error,
        Question,
        Help
    }
}
