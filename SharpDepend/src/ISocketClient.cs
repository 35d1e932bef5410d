/*
 * A client connection that connects, writes and reads byte ranges, reports available bytes and
 * closes.
 */
namespace SharpDepend
{
    public interface ISocketClient
    {
        bool IsConnected { get; }
        void Connect(string ip, int port);
        void Write(byte[] data, int offset, int length);
        int GetAvailable();
        int ReadByte();
        void Read(byte[] data, int offset, int length);
        void Close();
        string IP { get; }
    }
}
