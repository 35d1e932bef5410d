// Stand-in for BlueWave.Interop.Asio's driver host (not served): lists no installed driver;
// SelectDriver refuses, as no driver can be loaded here.
using System;

namespace BlueWave.Interop.Asio
{
    public class AsioDriver
    {
        public static InstalledDriver[] InstalledDrivers
        {
            get { return new InstalledDriver[0]; }
        }

        public static AsioDriver SelectDriver(InstalledDriver driver)
        {
            throw new InvalidOperationException("No ASIO driver can be loaded: " + (driver != null ? driver.Name : "none"));
        }

        public event EventHandler BufferUpdate;

        public double SampleRate { get; private set; }
        public int NumberInputChannels { get { return InputChannels.Length; } }
        public int NumberOutputChannels { get { return OutputChannels.Length; } }
        public Channel[] InputChannels { get; private set; } = new Channel[0];
        public Channel[] OutputChannels { get; private set; } = new Channel[0];
        public BufferSize BufferSizex { get; private set; } = new BufferSize();

        /// <summary>
        /// These do nothing here, and BufferUpdate is never raised; in BlueWave they work the
        /// loaded ASIO driver's buffers and playback.
        /// </summary>
        public void CreateBuffers(bool useMaxBufferSize) { }
        public void DisposeBuffers() { }
        public void Start() { }
        public void Stop() { }
        public void Release() { }
        public void ShowControlPanel() { }
    }
}
