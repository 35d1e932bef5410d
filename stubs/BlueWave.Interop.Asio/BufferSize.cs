// Stand-in for BlueWave.Interop.Asio's driver host (not served): lists no installed driver;
// SelectDriver refuses, as no driver can be loaded here.
using System;

namespace BlueWave.Interop.Asio
{
    public class BufferSize
    {
        public int MinSize { get; set; }
        public int MaxSize { get; set; }
        public int PreferredSize { get; set; }
    }
}
