namespace SharpDepend
{
    public interface ISocketServer
    {
        void Start();
        void Stop();

        /// <summary>
        /// Blocks until a client connects.
        /// </summary>
        ISocketClient AcceptTcpClient();
    }
}
