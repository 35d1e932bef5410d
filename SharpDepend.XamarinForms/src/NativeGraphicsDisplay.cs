/*
 * A Xamarin.Forms view that stands in for a platform graphics display. It sets the wrapped display
 * as its NativeControl and forwards events, touch input, textures and settings to it. On top of
 * that it handles viewport sizing. It keeps the last size reported through
 * RaiseOnNativeSizeChanged and pushes that size to the current graphics device when the size
 * changes, when NativeControl is assigned again, or when GraphicsDeviceChanged installs a new
 * device. GraphicsDisplayManager creates these and calls GraphicsDeviceChanged on each one when a
 * device switch happens on its side.
 */
using System;
using SharpDepend.XamarinForms.Controls;
using SharpDepend.Classes;
using SharpDepend.Datatypes;

namespace SharpDepend.XamarinForms
{
    internal class NativeGraphicsDisplay : NativeView, IGraphicsDisplay, ITouchListener
    {
        /// <summary>
        /// Each instance gets the next number in creation order, so the first is 0 and the second
        /// is 1.
        /// </summary>
        private static int sID = 0;
        readonly IGraphicsDisplay mNativeGraphicsDisplay;
        /// <summary>
        /// Both stay at 0 until the first size report, so a device assigned before then gets a 0 by
        /// 0 viewport.
        /// </summary>
        double mWidth;
        double mHeight;
        int ID;
        internal NativeGraphicsDisplay(IGraphicsDisplay nativeGraphicsDisplay)
        {
            ID = sID++;
            mNativeGraphicsDisplay = nativeGraphicsDisplay;
            // This assignment comes before the subscription below, so it does not run the viewport
            // handler. Only later reassignments do.
            NativeControl = nativeGraphicsDisplay;
            OnNativeViewChanged += NativeGraphicsDisplay_OnNativeViewChanged;
            OnNativeSizeChanged += NativeGraphicsDisplay_OnNativeSizeChanged;
        }

        /// <summary>
        /// Re-applies the cached size, because the device behind a new native control may not have
        /// it yet.
        /// </summary>
        void NativeGraphicsDisplay_OnNativeViewChanged()
        {
            if (GraphicsDevice != null)
            {
                GraphicsDevice.SetViewportSize(mWidth, mHeight);
            }
        }

        /// <summary>
        /// The size is stored even with no device, so GraphicsDeviceChanged can apply it later.
        /// </summary>
        void NativeGraphicsDisplay_OnNativeSizeChanged(double width, double height)
        {
            mWidth = width;
            mHeight = height;
            if (GraphicsDevice != null)
            {
                GraphicsDevice.SetViewportSize(width, height);
            }
        }

        /// <summary>
        /// The accessors forward subscriptions, so handlers are held and raised by the wrapped
        /// display, not by this view.
        /// </summary>
        public event Action DeviceLoaded
        {
            add { mNativeGraphicsDisplay.DeviceLoaded += value; }
            remove { mNativeGraphicsDisplay.DeviceLoaded -= value; }
        }

        public event Action DeviceUnloaded
        {
            add { mNativeGraphicsDisplay.DeviceUnloaded += value; }
            remove { mNativeGraphicsDisplay.DeviceUnloaded -= value; }
        }

        /// <summary>
        /// The wrapped display takes the device first, then the cached size goes to the device
        /// itself. A null device is forwarded with no sizing.
        /// </summary>
        public void GraphicsDeviceChanged(IGraphicsDevice device)
        {
            mNativeGraphicsDisplay.GraphicsDeviceChanged(device);
            if (device != null)
            {
                device.SetViewportSize(mWidth, mHeight);
            }
        }

        public IGraphicsDevice GraphicsDevice
        {
            // Always reads the wrapped display's device, so the size handlers act on whatever
            // device it currently holds.
            get { return mNativeGraphicsDisplay.GraphicsDevice; }
        }

        #region ITouchListener Member

        /// <summary>
        /// Each accessor casts at the point of use, so a wrapped display that is not an
        /// ITouchListener throws InvalidCastException only when touch events are subscribed or
        /// raised.
        /// </summary>
        public event EventHandlerMouseDownAction PointDown
        {
            add { ((ITouchListener)mNativeGraphicsDisplay).PointDown += value; }
            remove { ((ITouchListener)mNativeGraphicsDisplay).PointDown -= value; }
        }

        public event EventHandlerMouseAction PointMove
        {
            add { ((ITouchListener)mNativeGraphicsDisplay).PointMove += value; }
            remove { ((ITouchListener)mNativeGraphicsDisplay).PointMove -= value; }
        }

        public event EventHandlerMouseAction PointUp
        {
            add { ((ITouchListener)mNativeGraphicsDisplay).PointUp += value; }
            remove { ((ITouchListener)mNativeGraphicsDisplay).PointUp -= value; }
        }

        public event EventHandlerMouseWheelAction PointWheel
        {
            add { ((ITouchListener)mNativeGraphicsDisplay).PointWheel += value; }
            remove { ((ITouchListener)mNativeGraphicsDisplay).PointWheel -= value; }
        }

        public event EventHandlerMouseAction PointHover
        {
            add { ((ITouchListener)mNativeGraphicsDisplay).PointHover += value; }
            remove { ((ITouchListener)mNativeGraphicsDisplay).PointHover -= value; }
        }

        /// <summary>
        /// The wrapped listener's return value is passed back unchanged.
        /// </summary>
        public bool OnMouseDown(ref TouchLocation location, int id, int touchCount)
        {
            return ((ITouchListener)mNativeGraphicsDisplay).OnMouseDown(ref location, id, touchCount);
        }

        public void OnMouseMove(ref TouchLocation location, int id, int touchCount)
        {
            ((ITouchListener)mNativeGraphicsDisplay).OnMouseMove(ref location, id, touchCount);
        }

        public void OnMouseUp(ref TouchLocation location, int id, int touchCount)
        {
            ((ITouchListener)mNativeGraphicsDisplay).OnMouseUp(ref location, id, touchCount);
        }

        public void OnMouseWheel(ref TouchLocation location)
        {
            ((ITouchListener)mNativeGraphicsDisplay).OnMouseWheel(ref location);
        }

        public void OnMouseHover(ref TouchLocation location, int id, int touchCount)
        {
            ((ITouchListener)mNativeGraphicsDisplay).OnMouseHover(ref location, id, touchCount);
        }

        #endregion

        #region IGraphicsDisplay Member

        /// <summary>
        /// This returns the wrapped display's lock object, so locking through either one excludes
        /// the other.
        /// </summary>
        public object Locker
        {
            get { return mNativeGraphicsDisplay.Locker; }
        }

        public bool Ready
        {
            get { return mNativeGraphicsDisplay.Ready; }
        }

        public bool Enable
        {
            get
            {
                return mNativeGraphicsDisplay.Enable;
            }
            set
            {
                mNativeGraphicsDisplay.Enable = value;
            }
        }

        public bool RenderTextures
        {
            get
            {
                return mNativeGraphicsDisplay.RenderTextures;
            }
            set
            {
                mNativeGraphicsDisplay.RenderTextures = value;
            }
        }

        public IGraphicsDevice ManualGraphicsDevice
        {
            get
            {
                return mNativeGraphicsDisplay.ManualGraphicsDevice;
            }
            set
            {
                mNativeGraphicsDisplay.ManualGraphicsDevice = value;
            }
        }

        /// <summary>
        /// Textures are registered on the wrapped display, so ContainsTexture reports the same set
        /// whichever object is asked.
        /// </summary>
        public void RegisterTexture(Texture texture)
        {
            mNativeGraphicsDisplay.RegisterTexture(texture);
        }

        public void UnregisterTexture(Texture texture)
        {
            mNativeGraphicsDisplay.UnregisterTexture(texture);
        }

        public bool ContainsTexture(Texture texture)
        {
            return mNativeGraphicsDisplay.ContainsTexture(texture);
        }
        #endregion


    }
}
