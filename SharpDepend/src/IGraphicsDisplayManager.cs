/*
 * Besides creating displays, keeps a set of GraphicDevice choices: devices are added, one is set
 * as current, CreateDevice turns a GraphicDevice into an IGraphicsDevice, and the displays in use
 * can be enumerated.
 */
using System.Collections.Generic;

namespace SharpDepend
{
    /// <summary>
    /// Creates graphics displays and the devices they draw through.
    /// </summary>
    public interface IGraphicsDisplayManager
    {
        GraphicDevice CurrentUsingDevice { get; }
        IGraphicsDisplay CreateGraphicsDisplay();
        IGraphicsDisplay CreateGraphicsDisplay(IGraphicsDevice graphicsDevice);
        void SetGraphicsDevice(GraphicDevice device);
        void AddDevice(GraphicDevice device);
        IEnumerable<GraphicDevice> AvailableDevices { get; }
        void SetupDisplay(IGraphicsDisplay display);
        void AddMultitouch(IGraphicsDisplay display);
        IGraphicsDevice CreateDevice(GraphicDevice device);
        IEnumerable<IGraphicsDisplay> GraphicsDisplaysInUse { get; }
    }
}
