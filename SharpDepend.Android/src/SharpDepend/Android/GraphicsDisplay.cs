/*
 * The display manager pairs this view with a device by calling GraphicsDeviceChanged and then the
 * device's Initialize, and it repeats both calls whenever the device type changes. mLocker guards
 * the device swap, the texture list and the drawing of the back buffer, so OnDraw never reads from
 * a device that is half replaced. Touch callbacks from the touch manager are passed on unchanged
 * as the Point events.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using SharpDepend.Classes;
using SharpDepend.Datatypes;

namespace SharpDepend.Android
{
    /// <summary>
    /// The Android surface of a graphics device. With the software renderer the view draws the
    /// device's back buffer. The device has the view's size (0 by 0 until the view is laid out,
    /// as an Android view's). DeviceLoaded and DeviceUnloaded follow the view being attached to and
    /// detached from the window. Textures are kept here so a new device gets every texture the
    /// display holds.
    /// </summary>
    internal class GraphicsDisplay : global::Android.Views.View, IGraphicsDisplay, ITouchListener
    {
        /// <summary>
        /// Exposed as Locker, so code outside the view can take the same lock that OnDraw holds
        /// while it copies the back buffer.
        /// </summary>
        private readonly object mLocker = new object();
        /// <summary>
        /// The display's own list of textures. It is replayed into every new device in
        /// GraphicsDeviceChanged.
        /// </summary>
        private readonly List<Texture> mTextures = new List<Texture>();
        private readonly Paint mPaint = new Paint();
        private IGraphicsDevice mGraphicsDevice;
        /// <summary>
        /// Tracks window attachment, so DeviceLoaded and DeviceUnloaded are raised only while the
        /// view is attached and come in pairs.
        /// </summary>
        private bool mAttached;

        public event Action DeviceLoaded;
        public event Action DeviceUnloaded;

        public event EventHandlerMouseDownAction PointDown;
        public event EventHandlerMouseAction PointMove;
        public event EventHandlerMouseAction PointUp;
        public event EventHandlerMouseAction PointHover;
        public event EventHandlerMouseWheelAction PointWheel;

        public GraphicsDisplay(Context context) : base(context)
        {
        }

        public object Locker { get { return mLocker; } }

        public IGraphicsDevice GraphicsDevice { get { return mGraphicsDevice; } }

        /// <summary>
        /// False when there is no device, so callers need no null check.
        /// </summary>
        public bool Ready { get { return mGraphicsDevice != null && mGraphicsDevice.Ready; } }

        public bool Enable
        {
            get { return mGraphicsDevice != null && mGraphicsDevice.Enable; }
            // The value is dropped when no device exists and is not kept for a later device.
            set { if (mGraphicsDevice != null) mGraphicsDevice.Enable = value; }
        }

        public bool RenderTextures
        {
            get { return mGraphicsDevice != null && mGraphicsDevice.RenderTextures; }
            set { if (mGraphicsDevice != null) mGraphicsDevice.RenderTextures = value; }
        }

        /// <summary>
        /// A device made by the caller (GraphicsDisplayManager.CreateDevice) that replaces the one
        /// the display manager gave this display.
        /// </summary>
        public IGraphicsDevice ManualGraphicsDevice
        {
            get { return mGraphicsDevice; }
            set
            {
                // The swap runs before Initialize, so the new device already has the view's size
                // and every texture when it initializes. This is the same order that SetupDisplay
                // uses.
                GraphicsDeviceChanged(value);
                if (value != null)
                    value.Initialize(this);
            }
        }

        protected override void OnAttachedToWindow()
        {
            base.OnAttachedToWindow();
            mAttached = true;
            // Raised only when a device exists. If the device arrives later, GraphicsDeviceChanged
            // raises the event itself.
            if (mGraphicsDevice != null)
                DeviceLoaded?.Invoke();
        }

        protected override void OnDetachedFromWindow()
        {
            // Raised before base.OnDetachedFromWindow, while the view is still attached.
            if (mAttached && mGraphicsDevice != null)
                DeviceUnloaded?.Invoke();
            mAttached = false;
            base.OnDetachedFromWindow();
        }

        protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
            base.OnSizeChanged(w, h, oldw, oldh);
            // Keeps the device at the view's pixel size. This is usually the first non-zero size
            // the device receives.
            if (mGraphicsDevice != null)
                mGraphicsDevice.SetViewportSize(w, h);
        }

        protected override void OnDraw(Canvas canvas)
        {
            // Only BuiltInGraphicsHost exposes a back buffer. With any other device this method
            // draws nothing.
            var host = mGraphicsDevice as BuiltInGraphicsHost;
            if (host != null && host.BackBuffer != null)
            {
                lock (mLocker)
                {
                    // The stride equals RenderWidth and the offset is 0, so the buffer is read as
                    // packed rows and drawn at the top-left corner.
                    canvas.DrawBitmap(host.BackBuffer, 0, host.RenderWidth, 0, 0, host.RenderWidth, host.RenderHeight, true, mPaint);
                }
            }
            base.OnDraw(canvas);
        }

        /// <summary>
        /// The old device is unloaded and disposed, the new one gets the display's textures.
        /// Called before the new device is initialized with this display.
        /// </summary>
        public void GraphicsDeviceChanged(IGraphicsDevice device)
        {
            IGraphicsDevice oldDevice = mGraphicsDevice;
            if (oldDevice != null)
            {
                // Unhooked so the old device no longer invalidates this view after the swap.
                oldDevice.ResolutionChanged -= Invalidate;
                if (mAttached)
                    DeviceUnloaded?.Invoke();
                // Disposed outside the lock, before the new device is stored.
                oldDevice.DisposeDevice();
            }
            lock (mLocker)
            {
                // Stored under the lock so a concurrent OnDraw sees either the old device or the
                // new one, never a half-updated state.
                mGraphicsDevice = device;
                if (device != null)
                {
                    device.ResolutionChanged += Invalidate;
                    // The size is 0 by 0 if the view has not been laid out yet. OnSizeChanged
                    // corrects it later.
                    device.SetViewportSize(Width, Height);
                    foreach (Texture texture in mTextures)
                        device.RegisterTexture(texture);
                }
            }
            // Raised after the new device holds its textures and size, and only when the view is
            // attached.
            if (device != null && mAttached)
                DeviceLoaded?.Invoke();
        }

        public void RegisterTexture(Texture texture)
        {
            lock (mLocker)
            {
                // Duplicates are allowed. UnregisterTexture removes only the first match.
                mTextures.Add(texture);
                if (mGraphicsDevice != null)
                    mGraphicsDevice.RegisterTexture(texture);
            }
        }

        public void UnregisterTexture(Texture texture)
        {
            lock (mLocker)
            {
                mTextures.Remove(texture);
                if (mGraphicsDevice != null)
                    mGraphicsDevice.UnregisterTexture(texture);
            }
        }

        public bool ContainsTexture(Texture texture)
        {
            return mTextures.Contains(texture);
        }

        public bool OnMouseDown(ref TouchLocation location, int id, int touchCount)
        {
            EventHandlerMouseDownAction pointDown = PointDown;
            // Returns false when no handler is subscribed, otherwise the handler's answer. The
            // delegate is copied to a local first, so it cannot become null between the check and
            // the call.
            return pointDown != null && pointDown(ref location, id, touchCount);
        }

        public void OnMouseMove(ref TouchLocation location, int id, int touchCount)
        {
            PointMove?.Invoke(ref location, id, touchCount);
        }

        public void OnMouseUp(ref TouchLocation location, int id, int touchCount)
        {
            PointUp?.Invoke(ref location, id, touchCount);
        }

        public void OnMouseHover(ref TouchLocation location, int id, int touchCount)
        {
            PointHover?.Invoke(ref location, id, touchCount);
        }

        public void OnMouseWheel(ref TouchLocation location)
        {
            PointWheel?.Invoke(ref location);
        }
    }
}
