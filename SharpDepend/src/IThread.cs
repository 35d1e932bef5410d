/*
 * A thread handle: Start runs it and Join waits until it ends.
 */
namespace SharpDepend
{
    public interface IThread
    {
        void Start();
        void Join();
    }
}
