/*
 * Holds one touch or mouse point: an ID fixed at construction, a position and a state, with mouse
 * fields that this constructor resets to none.
 */
namespace SharpDepend.Datatypes
{
    public struct TouchLocation
    {
        public readonly int ID;
        public double X;
        public double Y;
        public TouchLocationState State;
        public bool IsMouse;
        public MouseButton MouseButton;
        public double MouseWheel;

        public TouchLocation(int id, double x, double y, TouchLocationState state)
        {
            ID = id;
            X = x;
            Y = y;
            State = state;
            IsMouse = false;
            MouseButton = MouseButton.None;
            MouseWheel = 0;
        }
    }
}
