/*
 * The keys the keyboard service names: None, V and X.
 */
namespace SharpDepend
{
    public enum Key
    {
        None,
        V,
        X
    }
}
