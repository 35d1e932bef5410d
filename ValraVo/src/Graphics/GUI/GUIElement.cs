/*
 * Abstract base for a rectangular, touch-aware element. Its position and size live in one Vector4,
 * Render fills that rectangle with the background color, and each touch handler is a virtual no-op
 * for subclasses to override.
 */
using SharpDepend;
using SharpDepend.Classes;
using SharpDepend.Datatypes;

namespace ValraVo.Graphics.GUI
{
    public abstract class GUIElement : ITouchListener
    {
        public double Left
        {
            get
            {
                return Rectaqngle.X1;
            }
            set
            {
                Rectaqngle.X1 = value;
            }
        }
        public double Top
        {
            get
            {
                return Rectaqngle.Y1;
            }
            set
            {
                Rectaqngle.Y1 = value;
            }
        }

        /// <summary>
        /// The setter places the right edge relative to the current left edge, so set Left before
        /// Width. Left 10 then Width 50 puts the right edge at 60, and changing Left to 20
        /// afterwards leaves it at 60.
        /// </summary>
        public double Width
        {
            get
            {
                return Rectaqngle.Width;
            }
            set
            {
                Rectaqngle.X2 = Rectaqngle.X1 + value;
            }
        }
        public double Height
        {
            get
            {
                return Rectaqngle.Height;
            }
            set
            {
                Rectaqngle.Y2 = Rectaqngle.Y1 + value;
            }
        }

        /// <summary>
        /// A public field rather than a property, so Render can pass it by ref to the device and
        /// callers can edit its edges directly.
        /// </summary>
        public Vector4 Rectaqngle;

        private Color mBackground;
        public Color Background
        {
            get
            {
                return mBackground;
            }
            set
            {
                mBackground = value;
            }
        }

        public void Render( IGraphicsDevice canvas )
        {
            canvas.Draw( ref Rectaqngle, mBackground );
        }

        public virtual bool OnMouseDown( ref TouchLocation location, int id, int touchCount )
        {
            return false;
        }

        public virtual void OnMouseMove( ref TouchLocation location, int id, int touchCount )
        {
        }

        public virtual void OnMouseUp( ref TouchLocation location, int id, int touchCount )
        {
        }

        public virtual void OnMouseWheel( ref TouchLocation location )
        {
        }

        public virtual void OnMouseHover( ref TouchLocation location, int id, int touchCount )
        {
        }


        public event EventHandlerMouseDownAction PointDown;
        public event EventHandlerMouseAction PointMove;
        public event EventHandlerMouseAction PointUp;
        public event EventHandlerMouseWheelAction PointWheel;
        public event EventHandlerMouseAction PointHover;
    }
}
