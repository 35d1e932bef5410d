/*
 * Stages of a touch point; Move is another name for Moved.
 */
namespace SharpDepend.Datatypes
{
    public enum TouchLocationState
    {
        Pressed,
        Moved,
        Move = Moved,
        Released,
        Hovering,
        Invalid
    }
}
