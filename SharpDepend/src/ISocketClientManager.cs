/*
 * Creates socket clients; CreateClient takes no address, which Connect supplies.
 */
namespace SharpDepend
{
    public interface ISocketClientManager
    {
        ISocketClient CreateClient();
    }
}
