/*
 * Mouse buttons by name; Center is another name for Middle.
 */
namespace SharpDepend.Datatypes
{
    public enum MouseButton
    {
        None,
        Left,
        Right,
        Middle,
        Center = Middle,
        XButton1,
        XButton2
    }
}
