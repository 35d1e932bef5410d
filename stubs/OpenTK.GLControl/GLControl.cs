// Stand-in for OpenTK's GLControl (package OpenTK.GLControl, not served): a WinForms control whose
// window gets an OpenTK GraphicsContext of the asked mode and version. Windows only, as the
// original.
using System;
using System.Windows.Forms;
using OpenTK.Graphics;
using OpenTK.Platform;

namespace OpenTK
{
    public class GLControl : UserControl
    {
        private readonly GraphicsMode mMode;
        private readonly int mMajor;
        private readonly int mMinor;
        private readonly GraphicsContextFlags mFlags;
        private IWindowInfo mWindowInfo;

        /// <summary>
        /// The context of the control's window; made with the window handle.
        /// </summary>
        public IGraphicsContext Context { get; private set; }

        public GLControl(GraphicsMode mode, int major, int minor, GraphicsContextFlags flags)
        {
            mMode = mode;
            mMajor = major;
            mMinor = minor;
            mFlags = flags;
            // OpenGL paints the whole window; no background erase.
            SetStyle(ControlStyles.Opaque | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint, true);
            DoubleBuffered = false;
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            Toolkit.Init();
            mWindowInfo = Utilities.CreateWindowsWindowInfo(Handle);
            Context = new GraphicsContext(mMode, mWindowInfo, mMajor, mMinor, mFlags);
            Context.MakeCurrent(mWindowInfo);
            Context.LoadAll();
            base.OnHandleCreated(e);
        }

        protected override void OnHandleDestroyed(EventArgs e)
        {
            if (Context != null)
            {
                Context.Dispose();
                Context = null;
            }
            if (mWindowInfo != null)
            {
                mWindowInfo.Dispose();
                mWindowInfo = null;
            }
            base.OnHandleDestroyed(e);
        }

        protected override void OnResize(EventArgs e)
        {
            if (Context != null)
                Context.Update(mWindowInfo);
            base.OnResize(e);
        }

        /// <summary>
        /// Makes the context current on the calling thread; the window (and so the context) is
        /// made first if it is not yet.
        /// </summary>
        public void MakeCurrent()
        {
            if (!IsHandleCreated)
                CreateHandle();
            Context.MakeCurrent(mWindowInfo);
        }

        public void SwapBuffers()
        {
            Context.SwapBuffers();
        }
    }
}
