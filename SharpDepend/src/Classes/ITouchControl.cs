using SharpDepend.Datatypes;

namespace SharpDepend.Classes
{
    /// <summary>
    /// A source of touch points that the TouchManager polls.
    /// </summary>
    public interface ITouchControl
    {
        void GetState(FastStructList<TouchLocation> touches);
    }
}
