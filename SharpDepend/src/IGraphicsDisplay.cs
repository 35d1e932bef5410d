using System;
using SharpDepend.Classes;
using SharpDepend.Datatypes;

namespace SharpDepend
{
    /// <summary>
    /// A surface on screen that owns a graphics device and passes pointer input on.
    /// </summary>
    public interface IGraphicsDisplay : ITouchListener
    {
        event Action DeviceLoaded;
        event Action DeviceUnloaded;

        void GraphicsDeviceChanged(IGraphicsDevice device);
        IGraphicsDevice GraphicsDevice { get; }
        object Locker { get; }
        bool Ready { get; }
        bool Enable { get; set; }
        bool RenderTextures { get; set; }
        IGraphicsDevice ManualGraphicsDevice { get; set; }

        void RegisterTexture(Texture texture);
        void UnregisterTexture(Texture texture);
        bool ContainsTexture(Texture texture);
    }
}
