namespace SharpDepend
{
    public interface ISocketServerManager
    {
        ISocketServer CreateServer(string ip, int port);

        /// <summary>
        /// The address of this machine that other machines reach it by.
        /// </summary>
        string LocalIp { get; }
    }
}
