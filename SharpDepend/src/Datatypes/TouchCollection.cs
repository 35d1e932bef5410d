/*
 * Wraps a FastStructList's internal array and its count at construction, giving indexed read
 * access to touch points without copying them.
 */
namespace SharpDepend.Datatypes
{
    public struct TouchCollection
    {
        TouchLocation[] m_list;
        int m_length;

        public int Count { get { return m_length; } }

        public TouchCollection(FastStructList<TouchLocation> list)
        {
            m_list = list.mInternalList;
            m_length = list.Count;
        }

        public TouchLocation this[int data_index] { get { return m_list[data_index]; } }
    }
}
