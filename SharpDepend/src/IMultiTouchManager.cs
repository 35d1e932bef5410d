/*
 * Attaches touch input to a UI element of any type T.
 */
namespace SharpDepend
{
    public interface IMultiTouchManager
    {
        IMultiTouch CreateMultiTouch<T>(T onUIElement);
    }
}
