// Stand-in for BlueWave.Interop.Asio's driver host (not served): lists no installed driver;
// SelectDriver refuses, as no driver can be loaded here.
using System;

namespace BlueWave.Interop.Asio
{
    public class InstalledDriver
    {
        public string Name { get; set; }
    }
}
