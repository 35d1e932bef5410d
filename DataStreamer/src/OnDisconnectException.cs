using System;

namespace DataStreamer
{
    /// <summary>
    /// Thrown when the connection has been closed or broken while reading or writing.
    /// </summary>
    public class OnDisconnectException : Exception
    {
        public OnDisconnectException() : base("Disconnected.") { }
    }
}
