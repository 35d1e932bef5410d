/*
 * Stands in for a windowed display. A BuiltInGraphicsHost of the given size draws into a back
 * buffer, and tests read that buffer pixel by pixel. Simulated presses, moves and releases become
 * TouchLocation values that are raised as the display's pointer events, which a GUI manager
 * subscribes to. The constructor enables and initializes the host with this display, so frames can
 * be drawn at once. Texture calls go straight to the host.
 */
using System;
using SharpDepend;
using SharpDepend.Classes;
using SharpDepend.Datatypes;

namespace ValraVo.Tests.Gui
{
    /// <summary>
    /// A graphics display with no window: the software renderer BuiltInGraphicsHost is its device,
    /// and pointer input goes in through its ITouchListener methods, as a host control passes it on.
    /// </summary>
    public class HeadlessDisplay : IGraphicsDisplay
    {
        /// <summary>
        /// The renderer. Pixel reads its BackBuffer as rows of RenderWidth ARGB ints, so pixel (x,
        /// y) sits at y * RenderWidth + x; for example, (20, 8) on a 64-wide display is index 532.
        /// </summary>
        public readonly BuiltInGraphicsHost Host;

        public HeadlessDisplay(int width, int height)
        {
            Host = new BuiltInGraphicsHost(width, height) { Enable = true };
            Host.Initialize(this);
        }

        /// <summary>The drawn pixel as ARGB.</summary>
        public int Pixel(int x, int y) => Host.BackBuffer[y * Host.RenderWidth + x];

        /// <summary>
        /// Raises DeviceLoaded only if something has subscribed; the page test calls it before its
        /// first timer tick.
        /// </summary>
        public void Load() => DeviceLoaded?.Invoke();

        /// <summary>
        /// Each gesture uses touch id 0 and a count of 1, so a run of Press, Move and Release calls
        /// forms one single-finger stream. The TouchLocation is a local passed by ref, so any
        /// change a handler makes to it is dropped, and Press discards the handled result.
        /// </summary>
        public void Press(double x, double y) { var l = new TouchLocation(0, x, y, TouchLocationState.Pressed); OnMouseDown(ref l, 0, 1); }
        public void Move(double x, double y) { var l = new TouchLocation(0, x, y, TouchLocationState.Moved); OnMouseMove(ref l, 0, 1); }
        public void Release(double x, double y) { var l = new TouchLocation(0, x, y, TouchLocationState.Released); OnMouseUp(ref l, 0, 1); }

        public event Action DeviceLoaded;
        public event Action DeviceUnloaded;
        public event EventHandlerMouseDownAction PointDown;
        public event EventHandlerMouseAction PointMove;
        public event EventHandlerMouseAction PointUp;
        public event EventHandlerMouseAction PointHover;
        public event EventHandlerMouseWheelAction PointWheel;

        public IGraphicsDevice GraphicsDevice => Host;
        public IGraphicsDevice ManualGraphicsDevice { get; set; }
        public object Locker { get; } = new object();
        /// <summary>
        /// Ready is always true because the host exists from construction on. Enable reads and
        /// writes the host's own flag, so turning it off here turns off the host.
        /// </summary>
        public bool Ready => true;
        public bool Enable { get => Host.Enable; set => Host.Enable = value; }
        public bool RenderTextures { get; set; } = true;

        /// <summary>
        /// A device change is ignored: the host set in the constructor stays the device.
        /// </summary>
        public void GraphicsDeviceChanged(IGraphicsDevice device) { }
        public void RegisterTexture(Texture texture) => Host.RegisterTexture(texture);
        public void UnregisterTexture(Texture texture) => Host.UnregisterTexture(texture);
        public bool ContainsTexture(Texture texture) => Host.Textures.Contains(texture);

        /// <summary>
        /// With no PointDown subscriber the press reports false, meaning not handled; otherwise the
        /// subscriber's answer is passed back.
        /// </summary>
        public bool OnMouseDown(ref TouchLocation l, int id, int count) => PointDown?.Invoke(ref l, id, count) ?? false;
        public void OnMouseMove(ref TouchLocation l, int id, int count) => PointMove?.Invoke(ref l, id, count);
        public void OnMouseUp(ref TouchLocation l, int id, int count) => PointUp?.Invoke(ref l, id, count);
        public void OnMouseHover(ref TouchLocation l, int id, int count) => PointHover?.Invoke(ref l, id, count);
        public void OnMouseWheel(ref TouchLocation l) => PointWheel?.Invoke(ref l);
    }
}
