using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using SharpDepend.Classes;
using SharpDepend.Datatypes;
using MouseButton = SharpDepend.Datatypes.MouseButton;

namespace SharpDepend.WPF
{
    /// <summary>
    /// Mouse input of a WPF element as touches for the TouchManager: the element's mouse events
    /// are queued, in element coordinates, and handed out when the TouchManager polls.
    /// </summary>
    internal class MultiTouchManager : IMultiTouchManager
    {
        public IMultiTouch CreateMultiTouch<T>(T onUIElement)
        {
            return new MultiTouch((UIElement)(object)onUIElement);
        }

        private class MultiTouch : IMultiTouch, ITouchControl
        {
            /// <summary>
            /// The mouse is one pointer, so every touch has this ID.
            /// </summary>
            private const int MOUSE_ID = 0;
            private readonly UIElement mElement;
            private readonly List<TouchLocation> mQueue = new List<TouchLocation>();
            private bool mPressed;

            public MultiTouch(UIElement element)
            {
                mElement = element;
                element.PreviewMouseDown += Element_PreviewMouseDown;
                element.PreviewMouseMove += Element_PreviewMouseMove;
                element.PreviewMouseUp += Element_PreviewMouseUp;
                element.PreviewMouseWheel += Element_PreviewMouseWheel;
                element.MouseEnter += Element_MouseEnter;
            }

            private void Add(MouseEventArgs e, TouchLocationState state, MouseButton button, double wheel)
            {
                Point position = e.GetPosition(mElement);
                mQueue.Add(new TouchLocation(MOUSE_ID, position.X, position.Y, state) { IsMouse = true, MouseButton = button, MouseWheel = wheel });
            }

            private static MouseButton Convert(System.Windows.Input.MouseButton button)
            {
                switch (button)
                {
                    case System.Windows.Input.MouseButton.Left: return MouseButton.Left;
                    case System.Windows.Input.MouseButton.Right: return MouseButton.Right;
                    case System.Windows.Input.MouseButton.Middle: return MouseButton.Middle;
                    case System.Windows.Input.MouseButton.XButton1: return MouseButton.XButton1;
                    default: return MouseButton.XButton2;
                }
            }

            /// <summary>
            /// The element captures the mouse while a button is held, so it keeps the pointer
            /// when it leaves the element, as a touch does.
            /// </summary>
            private void Element_PreviewMouseDown(object sender, MouseButtonEventArgs e)
            {
                mPressed = true;
                mElement.CaptureMouse();
                Add(e, TouchLocationState.Pressed, Convert(e.ChangedButton), 0);
            }

            private void Element_PreviewMouseMove(object sender, MouseEventArgs e)
            {
                Add(e, mPressed ? TouchLocationState.Moved : TouchLocationState.Hovering, MouseButton.None, 0);
            }

            private void Element_MouseEnter(object sender, MouseEventArgs e)
            {
                if (!mPressed)
                    Add(e, TouchLocationState.Hovering, MouseButton.None, 0);
            }

            private void Element_PreviewMouseUp(object sender, MouseButtonEventArgs e)
            {
                if (!mPressed)
                    return;
                mPressed = false;
                mElement.ReleaseMouseCapture();
                Add(e, TouchLocationState.Released, Convert(e.ChangedButton), 0);
            }

            private void Element_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
            {
                Add(e, TouchLocationState.Invalid, MouseButton.None, e.Delta);
            }

            /// <summary>
            /// Runs on the GUI timer, on the thread that raises the mouse events.
            /// </summary>
            public void GetState(FastStructList<TouchLocation> touches)
            {
                touches.Clear();
                for (int i = 0; i < mQueue.Count; i++)
                    touches.Add(mQueue[i]);
                mQueue.Clear();
            }
        }
    }
}
