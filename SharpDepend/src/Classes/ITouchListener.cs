/*
 * Declares the pointer callbacks a touch listener raises and the On methods that feed them.
 */
using SharpDepend.Datatypes;

namespace SharpDepend.Classes
{
    /// <summary>
    /// The down handler's bool answer goes back to the caller of OnMouseDown; in GraphicsDisplay,
    /// no handler gives false.
    /// </summary>
    public delegate bool EventHandlerMouseDownAction(ref TouchLocation location, int id, int touchCount);
    /// <summary>
    /// Location travels by ref, so a handler works on the caller's TouchLocation itself.
    /// </summary>
    public delegate void EventHandlerMouseAction(ref TouchLocation location, int id, int touchCount);
    /// <summary>
    /// Wheel callbacks carry no pointer id or touch count.
    /// </summary>
    public delegate void EventHandlerMouseWheelAction(ref TouchLocation location);

    /// <summary>
    /// Receives pointer input from a TouchManager.
    /// </summary>
    public interface ITouchListener
    {
        event EventHandlerMouseDownAction PointDown;
        event EventHandlerMouseAction PointMove;
        event EventHandlerMouseAction PointUp;
        event EventHandlerMouseAction PointHover;
        event EventHandlerMouseWheelAction PointWheel;

        bool OnMouseDown(ref TouchLocation location, int id, int touchCount);
        void OnMouseMove(ref TouchLocation location, int id, int touchCount);
        void OnMouseUp(ref TouchLocation location, int id, int touchCount);
        void OnMouseHover(ref TouchLocation location, int id, int touchCount);
        void OnMouseWheel(ref TouchLocation location);
    }
}
