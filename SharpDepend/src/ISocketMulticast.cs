using System;
using SharpDepend.Datatypes;

namespace SharpDepend
{
    public delegate void MulticastListenerResult(byte[] data);

    public interface ISocketMulticast : IDisposable
    {
        BoolResult CreateMulticastListener(string groupIp, int port);
        void CreateMulticastSender(string groupIp, int port);

        /// <summary>
        /// Receives the next datagram and hands it to the callback.
        /// </summary>
        void Read(MulticastListenerResult result);
        void Write(byte[] data, int length);
    }
}
